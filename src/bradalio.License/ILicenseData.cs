/*
 * Read-only view of a license's serial numbers and licensed module names.
 */
using System.Collections.Generic;

namespace bradalio.License
{
    public interface ILicenseData
    {
        string Serialnumber { get; }

        string ControllerSerialnumber { get; }

        IEnumerable<string> LicenseModules { get; }
    }
}
