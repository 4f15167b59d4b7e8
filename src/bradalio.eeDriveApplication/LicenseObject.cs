/*
 * Wraps validated license data together with the file it came from, and exposes the data's module
 * names as LicenseType values.
 */
using bradalio.License;
using System.Collections.Generic;
using System.Linq;

namespace bradalio.eeDriveApplication
{
    public class LicenseObject
    {
        private ILicenseData licenseData;

        private string filename;

        public LicenseObject(ILicenseData licenseData, string filename)
        {
            this.licenseData = licenseData;
            this.filename = filename;
        }

        public string Filename => filename;

        public string Serialnumber => licenseData.Serialnumber;

        public string ControllerSerialnumber => licenseData.ControllerSerialnumber;

        /// <summary>
        /// Gets the license modules.
        /// </summary>
        public IEnumerable<LicenseType> LicenseModules
        {
            get
            {
                // Lazy iterator: the data is re-read and converted on each enumeration. Unknown
                // module names come out as NoLicense rather than being skipped.
                foreach (var lic in licenseData.LicenseModules)
                {
                    yield return convert(lic);
                }
            }
        }

        private LicenseType convert(string licenseString)
        {
            switch (licenseString)
            {                
                case "License1":
                    return LicenseType.LicenseModule1;
                case "License2":
                    return LicenseType.LicenseModule2;
                case "License3":
                    return LicenseType.LicenseModule3;
                case "License4":
                    return LicenseType.LicenseModule4;
                case "License5":
                    return LicenseType.LicenseModule5;
                case "License6":
                    return LicenseType.LicenseModule6;
                default:
                    return LicenseType.NoLicense;
            }
        }

        /// <summary>
        /// Checks whether any of the license modules is contained in the given license.
        /// </summary>
        public bool HasLicense(LicenseType license)
        {
            // HasFlag is true when all bits of module l are set in license. Passing a combined
            // flag value therefore asks whether the license holds at least one of those modules.
            return this.LicenseModules.Any(l => license.HasFlag(l));
        }

        /// <summary>
        /// Shared placeholder with empty serial numbers, an empty file name and no modules.
        /// LicenseConverter shows it as the no-license text.
        /// </summary>
        public static LicenseObject EmptyLicense = new LicenseObject(new LicenseData(string.Empty, string.Empty, new string[0]), string.Empty);
    }
}
