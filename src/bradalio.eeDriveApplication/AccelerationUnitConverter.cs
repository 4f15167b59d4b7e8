using System;
using System.Windows.Data;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Converts the value of acceleration standard unit in the user setting unit
    /// </summary>
    internal class AccelerationUnitConverter : IValueConverter
    {
        #region Private member
        /// <summary>
        /// Circumference of a 150 mm roll in metres: 150 * π / 1000 ≈ 0.4712 m per revolution.
        /// </summary>
        private double rollCircumferenceM = 150 * Math.PI / 1000;
        #endregion

        /// <summary>
        /// Converts the value of acceleration (rpm/s) into the user's preferred output format
        /// </summary>
        /// <param name="value">Old acceleration value (rpm/s)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Converted acceleration value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unit setting is read on every call, so a changed setting applies from the next
            // conversion on.
            AccelerationUnit acceleration = AccelerationUnitSettings.getAccelerationUnit();
            double accelerationRPM = System.Convert.ToDouble(value);

            switch (acceleration)
            {
                case AccelerationUnit.RotationPerMinutePerSecond:
                    return accelerationRPM;

                case AccelerationUnit.RotationPerSquareSecond:
                    return accelerationRPM / 60;

                case AccelerationUnit.MeterPerSquareSecond:
                    // rpm/s / 60 gives revolutions/s², and multiplying by the circumference gives
                    // m/s². For example, 600 rpm/s becomes 10 rev/s², which is about 4.712 m/s².
                    return accelerationRPM / 60 * rollCircumferenceM;

                // An unknown unit passes the value through unchanged as rpm/s.
                default:
                    return accelerationRPM;
            }
        }


        /// <summary>
        /// Converts the value of acceleration (meter/second^2) into rpm/s for easier call mechanism of SetAcceleration(int acceleration)
        /// </summary>
        /// <param name="value">Old acceleration value (meter/second^2)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Converted acceleration value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            AccelerationUnit acceleration = AccelerationUnitSettings.getAccelerationUnit();

            try
            {
                double doubleValue = System.Convert.ToDouble(value);

                switch (acceleration)
                {
                    case AccelerationUnit.RotationPerMinutePerSecond:
                        return doubleValue;

                    case AccelerationUnit.RotationPerSquareSecond:
                        return doubleValue * 60;

                    case AccelerationUnit.MeterPerSquareSecond:
                        // This is the inverse of Convert: 4.712 m/s² * 60 / 0.4712 ≈ 600 rpm/s.
                        return (doubleValue * 60 / rollCircumferenceM);

                    default:
                        return doubleValue;
                }
            }
            catch (Exception)
            {
                // Input that is not a number (for example text) ends here. UnsetValue tells the
                // binding that no value was produced, so the source keeps its old value.
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }
    }
}
