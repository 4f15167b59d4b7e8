using System;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Units in which speeds are shown
    /// </summary>
    public enum SpeedUnit
    {
        RotationPerMinute,
        MeterPerMinute,
        MeterPerSecond,
        KiloMeterPerHour
    }

    /// <summary>
    /// Units in which accelerations are shown
    /// </summary>
    public enum AccelerationUnit
    {
        RotationPerMinutePerSecond,
        RotationPerSquareSecond,
        MeterPerSquareSecond
    }

    /// <summary>
    /// provides access to the speed unit setting
    /// </summary>
    public static class SpeedUnitSettings
    {
        public static SpeedUnit getSpeedUnit()
        {
            // A missing or unknown stored name falls back to RotationPerMinute instead of
            // throwing. A numeric string also parses, even one with no defined member.
            return Enum.TryParse(Properties.Settings.Default.SpeedUnit, out SpeedUnit unit) ? unit : SpeedUnit.RotationPerMinute;
        }

        public static void setSpeedUnit(SpeedUnit newUnit)
        {
            // The unit is stored by name, so reordering the enum keeps saved settings. Save writes
            // it at once.
            Properties.Settings.Default.SpeedUnit = newUnit.ToString();
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// provides access to the acceleration unit setting
    /// </summary>
    public static class AccelerationUnitSettings
    {
        public static AccelerationUnit getAccelerationUnit()
        {
            // Falls back the same way as getSpeedUnit.
            return Enum.TryParse(Properties.Settings.Default.AccelerationUnit, out AccelerationUnit unit) ? unit : AccelerationUnit.RotationPerMinutePerSecond;
        }

        public static void setAccelerationUnit(AccelerationUnit newUnit)
        {
            Properties.Settings.Default.AccelerationUnit = newUnit.ToString();
            Properties.Settings.Default.Save();
        }
    }
}
