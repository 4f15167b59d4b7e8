/*
 * Presents the analog setpoint settings of a connected drive, behind licence module 2. Properties
 * pass straight through to the drive, reading -1 and ignoring writes while none is set. Swapping
 * the drive moves the ValuesResetted subscription and raises an empty-name notification, and a
 * reset on the drive raises the same, so all bindings re-read.
 */
using System.Windows;

namespace bradalio.eeDriveApplication
{
    class AnalogNominalValueViewModel : BaseViewModel
    {
        private bradalio.Communication.eeDriveCommunication drive;
        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return drive; }
            set
            {
                if (drive != null) drive.ValuesResetted -= Drive_ValuesResetted;
                drive = value;
                onPropertyChanged("");
                if (drive != null) drive.ValuesResetted += Drive_ValuesResetted;
            }
        }

        #region Property
        /// <summary>
        /// The view shows ten times the drive value and divides by ten on write, e.g. a drive value
        /// of 2.5 appears as 25, and entering 30 stores 3.0; RotationNominalValue uses the same
        /// scaling, Offset and SecuredZero none.
        /// </summary>
        public float TorqueNominalValue
        {
            get => drive != null ? drive.TorqueNominalValue * 10f : -1;
            set { if (drive != null) drive.TorqueNominalValue = value / 10f; }
        }
        public float RotationNominalValue
        {
            get => drive != null ? drive.RotationNominalValue * 10f : -1;
            set { if (drive != null) drive.RotationNominalValue = value / 10f; }
        }
        public float Offset
        {
            get => this.drive != null ? this.drive.Offset : -1;
            set { if (this.drive != null) this.drive.Offset = value; }
        }
        public float SecuredZero
        {
            get => drive != null ? drive.SecuredZero : -1;
            set { if (drive != null) drive.SecuredZero = value; }
        }
        #endregion

        #region License
        public bool LicenseAvailable
        {
            get
            {
                if (drive == null) return false;
                // The licence is looked up by the drive's serial number as text, so the query is
                // made on every read of this property and of LicenseDialogVisible.
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), LicenseType.LicenseModule2);
            }
        }

        public Visibility LicenseDialogVisible
        {
            get
            {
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
