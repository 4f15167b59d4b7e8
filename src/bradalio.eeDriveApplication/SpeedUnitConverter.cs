using System;
using System.Windows.Data;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Converts the value of speed into the user setting selection
    /// </summary>
    internal class SpeedUnitConverter : IValueConverter
    {
        #region Private member
        /// <summary>
        /// Circumference in metres: 150 × π / 1000 ≈ 0.4712 m travelled per revolution.
        /// </summary>
        private double rollCircumferenceM = 150 * Math.PI / 1000;
        #endregion

        /// <summary>
        /// Converts the value of speed (rpm) into the users preferred output format
        /// </summary>
        /// <param name="value">Old speed value (rpm)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Converted speed value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unit is read on every conversion, so a changed setting applies to the next value
            // converted.
            SpeedUnit speedUnit = SpeedUnitSettings.getSpeedUnit();
            double speedRPM = System.Convert.ToDouble(value);

            switch (speedUnit)
            {
                case SpeedUnit.RotationPerMinute:
                    return speedRPM;

                case SpeedUnit.MeterPerMinute:
                    // For example, 100 rpm is 100 × 0.4712 ≈ 47.12 m/min, 0.785 m/s or 2.83 km/h.
                    return speedRPM * rollCircumferenceM;

                case SpeedUnit.MeterPerSecond:
                    return speedRPM * rollCircumferenceM / 60;

                case SpeedUnit.KiloMeterPerHour:
                    return speedRPM * rollCircumferenceM / 60 * 3600 / 1000;

                default:
                    return speedRPM;
            }
        }


        /// <summary>
        /// Converts the value of speed (meter/minute) into rpm for easier call mechanism of the velocity axis
        /// </summary>
        /// <param name="value">Old speed value (meter/minute)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Converted speed value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SpeedUnit speedUnit = SpeedUnitSettings.getSpeedUnit();

            try
            { 
                // Input that cannot be read as a number goes to the catch below.
                double doubleValue = System.Convert.ToDouble(value);
                
                switch (speedUnit)
                {
                    case SpeedUnit.RotationPerMinute:
                        return doubleValue;

                    case SpeedUnit.MeterPerMinute:
                        return doubleValue / rollCircumferenceM;

                    case SpeedUnit.MeterPerSecond:
                        return doubleValue / rollCircumferenceM * 60;

                    case SpeedUnit.KiloMeterPerHour:
                        // This is the inverse of Convert: 2.83 km/h / 0.4712 × 60 / 3600 × 1000 ≈
                        // 100 rpm.
                        return doubleValue / rollCircumferenceM * 60 / 3600 * 1000;

                    default:
                        return doubleValue;
                }
            }
            catch(Exception)
            {
                // UnsetValue tells the binding there is no value to write, so the source keeps its
                // old speed.
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }
    }
}
