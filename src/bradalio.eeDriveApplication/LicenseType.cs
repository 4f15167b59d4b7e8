using System;

namespace bradalio
{
    /// <summary>
    /// The licence modules that unlock parts of the program
    /// </summary>
    [Flags]
    public enum LicenseType
    {
        NoLicense = 0,
        /// <summary>
        /// Each module is one bit, so modules combine: Module1 | Module3 = 5.
        /// </summary>
        LicenseModule1 = 1,
        LicenseModule2 = 2,
        LicenseModule3 = 4,
        LicenseModule4 = 8,
        LicenseModule5 = 16,
        LicenseModule6 = 32
    }
}
