/*
 * Builds license XML from license data, signs it with an RSA private key, and reads it back after
 * checking the signature with the matching public key. CreateLicenseFile signs the document from
 * createXml and appends the signature under the root element. ValidateLicenseFile accepts only one
 * signature, placed directly under the root, whose single reference covers the whole document,
 * then rebuilds a LicenseData from the child elements. Both methods load their key from the path
 * in the static key fields, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace bradalio.License
{
    public class LicenseAdministrator
    {
        /// <summary>
        /// Element names shared by createXml and the queries in ValidateLicenseFile; changing one
        /// changes both the written and the accepted format.
        /// </summary>
        private static string serialNumberString = "serialnumber";
        private static string controllerSerialNumberString = "controllerSerialnumber";
        private static string licenseModulesString = "licenseModules";
        private static string licenseString = "license";
        /// <summary>
        /// Paths to files holding RSA key XML in the form FromXmlString reads; the private key file
        /// is needed for CreateLicenseFile and the public one for ValidateLicenseFile.
        /// </summary>
        public static string publicKeyFile;
        public static string privateKeyFile;

        public static XmlDocument CreateLicenseFile(ILicenseData data)
        {
            XmlDocument xDoc = createXml(data);
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(File.ReadAllText(privateKeyFile));

            SignedXml signedXml = new SignedXml(xDoc) {SigningKey = key};
            Reference reference = new Reference();
            // An empty URI with the enveloped transform signs the whole document while leaving the
            // Signature element out of the digest, so it can sit inside the signed root.
            reference.Uri = "";


            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
            signedXml.AddReference(reference);

            signedXml.ComputeSignature();
            XmlElement xmlDigitalSignature = signedXml.GetXml();
            // ImportNode makes the signature element belong to xDoc before it is appended; putting
            // it under the root is the layout ValidateLicenseFile requires.
            xDoc.DocumentElement.AppendChild(xDoc.ImportNode(xmlDigitalSignature, true));
            return xDoc;
        }

        public static ILicenseData ValidateLicenseFile(XmlDocument xDoc)
        {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(File.ReadAllText(publicKeyFile));

            SignedXml signedXml = new SignedXml(xDoc);
            // Signature elements are searched anywhere in the document in the XML Digital
            // Signature namespace, so zero or several matches are rejected before any check.
            XmlNodeList nodeList = xDoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);

            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            if (nodeList.Count >= 2)
            {
                throw new CryptographicException(
                    "Verification failed: More that one signature was found for the document.");
            }

            XmlElement root = xDoc.DocumentElement;
            // Requiring the signature to be a direct child of the root matches the enveloped
            // layout written by CreateLicenseFile.
            if (root == null || nodeList[0].ParentNode != root)
            {
                throw new CryptographicException("Verification failed: Signature is not part of the license element.");
            }

            signedXml.LoadXml((XmlElement) nodeList[0]);
            // A valid signature may reference only part of a document, so isWholeDocumentSigned
            // also demands the single empty-URI reference before any content is read.
            if (signedXml.CheckSignature(key) && isWholeDocumentSigned(signedXml))
            {
                // Queries are relative to the root and use no namespace, matching createXml;
                // exactly one direct child is required, so a missing or repeated element throws
                // FormatException.
                XmlNodeList sNode = root.SelectNodes(serialNumberString);
                string serialNumber;
                if (sNode.Count == 1)
                {
                    serialNumber = sNode[0].InnerText;
                }
                else
                {
                    throw new FormatException("Invalid file format: license file cannot be loaded");
                }

                XmlNodeList ctrlSerialNode = root.SelectNodes(controllerSerialNumberString);
                string ctrlSerialString;
                if (ctrlSerialNode.Count == 1)
                {
                    ctrlSerialString = ctrlSerialNode[0].InnerText;
                }
                else
                {
                    throw new FormatException("Invalid file format: license file cannot be loaded");
                }

                // Collects every license element under licenseModules in document order; for
                // example two children with text A and B give [A, B], and none gives an empty
                // array.
                XmlNodeList licNode = root.SelectNodes(licenseModulesString + "/" + licenseString);
                List<string> licenses = new List<string>();
                foreach (XmlNode node in licNode)
                {
                    licenses.Add(node.InnerText);
                }

                return new LicenseData(serialNumber, ctrlSerialString, licenses.ToArray());
            }
            else
            {
                throw new CryptographicException("Invalid signature: File cannot be loaded.");
            }
        }

        /// <summary>
        /// True only for exactly one reference whose URI is the empty string, which in XML
        /// signatures denotes the whole containing document.
        /// </summary>
        private static bool isWholeDocumentSigned(SignedXml signedXml)
        {
            var references = signedXml.SignedInfo.References;
            return references.Count == 1 && ((Reference) references[0]).Uri == "";
        }

        private static XmlDocument createXml(ILicenseData data)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = true;
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The document is still empty, so DocumentElement is null and InsertBefore with a null
            // reference simply appends the declaration as the first node.
            XmlElement root = xmlDoc.DocumentElement;

            xmlDoc.InsertBefore(xmldecl, root);
            XmlElement licenseParent = xmlDoc.CreateElement(string.Empty, "eeDrive", string.Empty);
            xmlDoc.AppendChild(licenseParent);

            XmlElement serialNumber = xmlDoc.CreateElement(string.Empty, serialNumberString, string.Empty);
            XmlText sNode = xmlDoc.CreateTextNode(data.Serialnumber);
            serialNumber.AppendChild(sNode);

            XmlElement controllerSerialnumber =
                xmlDoc.CreateElement(string.Empty, controllerSerialNumberString, string.Empty);
            XmlText cSerialNode = xmlDoc.CreateTextNode(data.ControllerSerialnumber);
            controllerSerialnumber.AppendChild(cSerialNode);

            XmlElement licenseModules = xmlDoc.CreateElement(string.Empty, licenseModulesString, string.Empty);
            // Each module name becomes its own license element, so duplicates are kept and an
            // empty sequence leaves licenseModules empty.
            foreach (var licenseModule in data.LicenseModules)
            {
                XmlElement license = xmlDoc.CreateElement(string.Empty, licenseString, string.Empty);
                XmlText lNode = xmlDoc.CreateTextNode(licenseModule);
                license.AppendChild(lNode);
                licenseModules.AppendChild(license);
            }

            // Children are added as serialnumber, controllerSerialnumber, licenseModules;
            // ValidateLicenseFile finds them by name, not position.
            licenseParent.AppendChild(serialNumber);
            licenseParent.AppendChild(controllerSerialnumber);
            licenseParent.AppendChild(licenseModules);

            return xmlDoc;
        }
    }
}
