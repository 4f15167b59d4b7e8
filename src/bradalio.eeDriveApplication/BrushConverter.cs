/*
 * Picks a brush from a bound value: ErrorBrush when the value is a non-generic ICollection holding
 * at least one element, and AccentBrush for null, for an empty collection or for anything that is
 * not a collection.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace bradalio.eeDriveApplication
{
    public class BrushConverter : IValueConverter
    {
        public Brush AccentBrush { get; set; }
        public Brush ErrorBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is ICollection &&(value as ICollection).Count > 0)
            {
                return ErrorBrush;
            }
            else
            {
                return AccentBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
