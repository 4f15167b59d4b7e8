/*
 * Exposes the acceleration and brake ramps of a connected drive to the acceleration view, behind
 * licence module 1. Each property reads and writes straight through to the drive, so nothing is
 * cached here; without a drive, reads return -1 and writes are dropped. Assigning Drive and the
 * drive's ValuesResetted event both raise a notification with an empty name, which WPF treats as
 * every property changed, so the whole view re-reads.
 */
using System.Windows;

namespace bradalio.eeDriveApplication
{
    class AccelerationViewModel : BaseViewModel
    {
        private bradalio.Communication.eeDriveCommunication drive;
        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return drive; }
            set
            {
                // The handler is detached from the old drive before the field is replaced, so a
                // drive that is no longer shown stops refreshing this view model.
                if (drive != null) drive.ValuesResetted -= Drive_ValuesResetted;
                drive = value;
                onPropertyChanged("");
                if (drive != null) drive.ValuesResetted += Drive_ValuesResetted;
            }
        }

        #region Property
        public float AccelerationR1
        {
            get => drive != null ? drive.AccelerationR1 : -1;
            set { if (drive != null) drive.AccelerationR1 = value; }
        }
        public float BrakeR2
        {
            get => drive != null ? drive.BrakeR2 : -1;
            set { if (drive != null) drive.BrakeR2 = value; }
        }
        public float BrakeFastStop
        {
            get => drive != null ? drive.BrakeFastStop : -1;
            set { if (drive != null) drive.BrakeFastStop = value; }
        }
        public float BrakeEndswitch
        {
            get => drive != null ? drive.BrakeEndswitch : -1;
            set { if (drive != null) drive.BrakeEndswitch = value; }
        }
        #endregion

        #region License
        public bool LicenseAvailable
        {
            get
            {
                if (drive == null) return false;
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), LicenseType.LicenseModule1);
            }
        }

        public Visibility LicenseDialogVisible
        {
            get
            {
                // Hidden still reserves the overlay's layout space, while Visible shows the
                // licence overlay whenever the module is missing or no drive is set.
                return LicenseAvailable ? Visibility.Hidden : Visibility.Visible;
            }
        }
        #endregion

        private void Drive_ValuesResetted(object sender, System.EventArgs e)
        {
            onPropertyChanged("");
        }
    }
}
