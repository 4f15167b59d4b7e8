/*
 * Stores the two serial numbers and module names as given, behind read-only properties;
 * ValidateLicenseFile returns one.
 */
using System.Collections.Generic;

namespace bradalio.License
{
    public class LicenseData : ILicenseData
    {
        public LicenseData(string serialNumber, string controllerSerialnumber, string[] licenseModules)
        {
            Serialnumber = serialNumber;
            // The array is assigned, not copied, so later changes by the caller show through
            // LicenseModules.
            LicenseModules = licenseModules;
            ControllerSerialnumber = controllerSerialnumber;
        }

        public string Serialnumber { get; }

        public string ControllerSerialnumber { get; }

        public IEnumerable<string> LicenseModules { get; }
    }
}
