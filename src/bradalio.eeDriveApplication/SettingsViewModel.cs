/*
 * Exposes the stored speed and acceleration units to a settings view, offering every value of each
 * enum and writing a choice straight to the application settings.
 */
using System;
using System.Collections.Generic;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// The view model of the settings view: the units of speeds and accelerations
    /// </summary>
    class SettingsViewModel : BaseViewModel
    {
        public IEnumerable<SpeedUnit> AvailableSpeedUnits => Enum.GetValues<SpeedUnit>();

        public IEnumerable<AccelerationUnit> AvailableAccelerationUnits => Enum.GetValues<AccelerationUnit>();

        public SpeedUnit SpeedUnit
        {
            // Read from the settings on every access; a stored text that does not parse as a unit
            // yields RotationPerMinute.
            get => SpeedUnitSettings.getSpeedUnit();
            set
            {
                SpeedUnitSettings.setSpeedUnit(value);
                onPropertyChanged(nameof(SpeedUnit));
            }
        }

        public AccelerationUnit AccelerationUnit
        {
            get => AccelerationUnitSettings.getAccelerationUnit();
            set
            {
                AccelerationUnitSettings.setAccelerationUnit(value);
                onPropertyChanged(nameof(AccelerationUnit));
            }
        }
    }
}
