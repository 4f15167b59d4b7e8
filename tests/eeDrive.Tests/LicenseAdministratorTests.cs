/*
 * Signs a license with a fresh RSA key pair and checks that validation returns its data, and that
 * it rejects a license whose content was changed or whose XML signature was removed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using bradalio.License;
using Xunit;

namespace eeDrive.Tests
{
    public class LicenseAdministratorTests : IDisposable
    {
        private readonly string keyFolder;

        public LicenseAdministratorTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own temporary
            // folder and 2048-bit key pair, written as private and public key XML into
            // LicenseAdministrator's static key paths.
            keyFolder = Directory.CreateTempSubdirectory("eeDriveKeys").FullName;
            using RSA rsa = RSA.Create(2048);
            LicenseAdministrator.privateKeyFile = Path.Combine(keyFolder, "private.xml");
            LicenseAdministrator.publicKeyFile = Path.Combine(keyFolder, "public.xml");
            File.WriteAllText(LicenseAdministrator.privateKeyFile, rsa.ToXmlString(true));
            File.WriteAllText(LicenseAdministrator.publicKeyFile, rsa.ToXmlString(false));
        }

        public void Dispose()
        {
            Directory.Delete(keyFolder, true);
        }

        private static XmlDocument createSignedLicense()
        {
            return LicenseAdministrator.CreateLicenseFile(new LicenseData("4711", "123456", new[] { "License1", "License6" }));
        }

        [Fact]
        public void SignedLicenseValidatesToItsData()
        {
            XmlDocument license = new XmlDocument();
            // Reloading from the outer XML text makes validation work on a parsed copy rather than
            // on the document object that was signed.
            license.LoadXml(createSignedLicense().OuterXml);

            ILicenseData data = LicenseAdministrator.ValidateLicenseFile(license);

            Assert.Equal("4711", data.Serialnumber);
            Assert.Equal("123456", data.ControllerSerialnumber);
            Assert.Equal(new[] { "License1", "License6" }, data.LicenseModules);
        }

        [Fact]
        public void ChangedOrUnsignedLicenseIsRefused()
        {
            XmlDocument changed = createSignedLicense();
            // Changing one element after signing must make validation throw
            // CryptographicException.
            changed.DocumentElement["controllerSerialnumber"].InnerText = "999999";
            Assert.Throws<CryptographicException>(() => LicenseAdministrator.ValidateLicenseFile(changed));

            XmlDocument unsigned = createSignedLicense();
            // The signature element is looked up in the XML-DSig namespace; once it is removed,
            // validation must also throw.
            XmlNode signature = unsigned.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
            unsigned.DocumentElement.RemoveChild(signature);
            Assert.Throws<CryptographicException>(() => LicenseAdministrator.ValidateLicenseFile(unsigned));
        }
    }
}
