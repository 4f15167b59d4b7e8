/*
 * Turns a LicenseObject into one display string for WPF bindings. A license with no modules shows
 * the localized no-license text; otherwise each module's localized name is joined with commas.
 * Binding back is refused.
 */
using bradalio.Language.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace bradalio.eeDriveApplication
{
    class LicenseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast assumes the bound value is a LicenseObject. LicenseObject.EmptyLicense has
            // no modules, so it takes the first branch.
            LicenseObject license = (LicenseObject)value;
            if (license.LicenseModules.Count() == 0)
            {
                return Resources.NoLicenseString;
            }
            else
            {
                string result = string.Empty;
                foreach (var lic in license.LicenseModules)
                {
                    result += conv(lic);
                    result += ", ";
                }
                // Drops the trailing ", " left by the loop. For example, modules 1 and 3 build "X
                // 1, X 3, " and end as "X 1, X 3", where X is the localized module text.
                result = result.Remove(result.Length - 2);
                return result;
            }
        }

        private string conv(LicenseType lic)
        {
            if (lic == LicenseType.LicenseModule1)
            {
                return Resources.ModuleString + " 1";
            }
            else if (lic == LicenseType.LicenseModule2)
            {
                return Resources.ModuleString + " 2";
            }
            else if (lic == LicenseType.LicenseModule3)
            {
                return Resources.ModuleString + " 3";
            }
            else if (lic == LicenseType.LicenseModule4)
            {
                return Resources.ModuleString + " 4";
            }
            else if (lic == LicenseType.LicenseModule5)
            {
                return Resources.ModuleString + " 5";
            }
            else if (lic == LicenseType.LicenseModule6)
            {
                return Resources.ModuleString + " 6";
            }
            // Values outside modules 1 to 6 show the no-license text inside the list. This
            // includes NoLicense, which LicenseObject produces for an unknown module string.
            return Resources.NoLicenseString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
