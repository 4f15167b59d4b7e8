/*
 * Lets a group of boolean controls, such as radio buttons, bind to one enum property, with each
 * control passing the enum member name it stands for as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace bradalio.eeDriveApplication
{
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            // Compares text and ignores case: value TwoStage with parameter "twostage" gives true.
            // A null value or parameter gives false.
            return String.Equals(checkValue, targetValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return null;

            bool useValue = (bool)value;
            string targetValue = parameter.ToString();

            // Only a control becoming true writes the enum; false returns Binding.DoNothing so the
            // source is untouched. Enum.Parse matches case and throws on a name that is not a
            // member.
            if (useValue)
                return Enum.Parse(targetType, targetValue);

            return Binding.DoNothing;
        }
    }
}
