/*
 * Keeps the process-wide set of validated licenses in memory, keyed by controller serial number,
 * and mirrors them as XML files in a folder under local application data. The single instance is
 * built on the first read of Instance. Its constructor points LicenseAdministrator at the public
 * key file and creates the license folder. Init loads and validates every file in that folder on a
 * background task. AddLicense validates, saves and stores a new license, and the query methods
 * answer from the dictionary.
 */
using bradalio.License;
using IdentityModel.Client;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace bradalio.eeDriveApplication
{
    public sealed class LicenseManager
    {
        private LicenseManager()
        {
            licenseDictionary = new Dictionary<string, LicenseObject>();
            logger = LogManager.GetLogger(typeof(LicenseManager));
            // The public key path is resolved against the current working directory, not the
            // license folder.
            LicenseAdministrator.publicKeyFile = Path.Combine(Directory.GetCurrentDirectory(), eeDriveApplication.Properties.Settings.Default.LicenseKeyPath);
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), eeDriveApplication.Properties.Settings.Default.LicensePath));
        }

        private Dictionary<string, LicenseObject> licenseDictionary;

        private ILog logger;

        /// <summary>
        /// The explicit static constructor keeps the type from being marked beforefieldinit. As a
        /// result, the instance is created only when Instance is first read, and the runtime's type
        /// initialization runs that creation once.
        /// </summary>
        private class Nested
        {
            static Nested() { }
            internal static readonly LicenseManager instance = new LicenseManager();
        }

        public static LicenseManager Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Lookup is by controller serial number, which is the dictionary key. NoLicense is always
        /// granted, even for unknown numbers; other values defer to LicenseObject.HasLicense.
        /// </summary>
        public bool HasLicenseForSerialnumber(string number, LicenseType license)
        {
            if (license == LicenseType.NoLicense)
            {
                return true;
            }
            return licenseDictionary.ContainsKey(number) && licenseDictionary[number].HasLicense(license);
        }

        public bool HasLicenseForSerialnumber(string number)
        {
            return licenseDictionary.ContainsKey(number);
        }

        /// <summary>
        /// Maps a controller serial number to the license's own serial number. Returns an empty
        /// string when no license is stored for it.
        /// </summary>
        public string SerialnumberForControllernumber(string number)
        {
            if (licenseDictionary.ContainsKey(number))
            {
                return licenseDictionary[number].Serialnumber;
            }
            else
            {
                return string.Empty;
            }
        }

        public async Task<int> Init()
        {
            // Runs the folder scan on a task so the caller is not blocked. The result is always 0.
            return await Task.Factory.StartNew(() =>
            {                
                var files = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), eeDriveApplication.Properties.Settings.Default.LicensePath));
                foreach (var file in files)
                {
                    if (file.ToLower() != LicenseAdministrator.publicKeyFile)
                    {
                        try
                        {
                            XmlDocument xmlLicense = new XmlDocument();
                            xmlLicense.Load(file);

                            ILicenseData licenseData = LicenseAdministrator.ValidateLicenseFile(xmlLicense);
                            if (licenseData != null)
                            {
                                var tmp = new LicenseObject(licenseData, file);
                                // Add throws on a second file with the same controller serial
                                // number. The catch below logs that error and the first entry
                                // stays.
                                licenseDictionary.Add(licenseData.ControllerSerialnumber, tmp);
                                logger.Info("License added with serialnumber " + licenseData.Serialnumber + " and license " + tmp.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error("Error reading license file:" + e.Message, e);
                        }
                    }
                }
                return 0;
            });
            
        }

        /// <summary>
        /// Inverse of LicenseObject.convert: gives the module name used in license data. Returns an
        /// empty string for NoLicense and any other value.
        /// </summary>
        public string convertLicenseToString(LicenseType type)
        {
            switch (type)
            {
                case LicenseType.LicenseModule1:
                    return "License1";
                case LicenseType.LicenseModule2:
                    return "License2";
                case LicenseType.LicenseModule3:
                    return "License3";
                case LicenseType.LicenseModule4:
                    return "License4";
                case LicenseType.LicenseModule5:
                    return "License5";
                case LicenseType.LicenseModule6:
                    return "License6";
                case LicenseType.NoLicense:
                default:
                    return string.Empty;
            }
        }

        public void AddLicense(XmlDocument xmlLicense)
        {
            var licenseData = LicenseAdministrator.ValidateLicenseFile(xmlLicense);
            // The file is named after the controller serial number. Importing a license for the
            // same controller therefore overwrites its earlier file and replaces the dictionary
            // entry below.
            var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), eeDriveApplication.Properties.Settings.Default.LicensePath) + "\\" + licenseData.ControllerSerialnumber + ".xml";
            xmlLicense.Save(filename);            
            if (licenseDictionary.ContainsKey(licenseData.ControllerSerialnumber))
            {
                licenseDictionary[licenseData.ControllerSerialnumber] = new LicenseObject(licenseData,filename);
            }
            else
            {
                licenseDictionary.Add(licenseData.ControllerSerialnumber, new LicenseObject(licenseData, filename));
            }
        }

        public IEnumerable<KeyValuePair<string,LicenseObject>> Licenses 
        {
            // Returns an array copy, so callers can enumerate it while the dictionary changes.
            get => licenseDictionary.ToArray();
        }

        internal void DeleteLicense(string key)
        {
            if (licenseDictionary.ContainsKey(key))
            {                
                licenseDictionary.Remove(key);
            }
        }
    }
}
