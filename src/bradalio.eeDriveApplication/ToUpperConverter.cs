/*
 * Shows a bound value in upper case: null becomes an empty string, and anything else goes through
 * ToString and ToUpper, which uses the current thread culture rather than the culture argument; 42
 * stays "42".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace bradalio.eeDriveApplication
{
    public class ToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString().ToUpper();
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
