/*
 * Converts a bound value to true when it is null and to false otherwise, so any object, even an
 * empty string, gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace bradalio.eeDriveApplication
{
    public class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
