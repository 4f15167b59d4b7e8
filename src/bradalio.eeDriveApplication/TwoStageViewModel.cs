/*
 * Backs the two-stage view, behind licence module 1: slow and fast rotation speeds, hysteresis,
 * and the activation-after-shutdown option with its delay. Values pass through to the drive and
 * read -1 or false while no drive is set. Assigning a drive and the drive's ValuesResetted event
 * both refresh every binding through an empty-name notification.
 */
using System.Windows;

namespace bradalio.eeDriveApplication
{
    class TwoStageViewModel : BaseViewModel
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
        /// Both speed setters raise an empty-name notification after writing, so every bound value
        /// re-reads from the drive after a speed change, not only the one that was edited.
        /// </summary>
        public float SlowRotationSpeed
        {
            get => drive != null ? this.drive.SlowRotationSpeed : -1;
            set { if (drive != null) this.drive.SlowRotationSpeed = value;
                onPropertyChanged(""); }
        }
        public float FastRotationSpeed
        {
            get => drive != null ? drive.FastRotationSpeed : -1;
            set { if (drive != null) drive.FastRotationSpeed = value;
                onPropertyChanged("");}
        }
        /// <summary>
        /// ActivationAfterShutdown and DelayTime each announce both names, so the bindings of
        /// either property refresh whenever one of the pair is written.
        /// </summary>
        public bool ActivationAfterShutdown
        {
            get => drive != null ? drive.ActivationAfterShutdown : false;
            set { if (drive != null) drive.ActivationAfterShutdown = value;
                onPropertyChanged("DelayTime");
                onPropertyChanged("ActivationAfterShutdown");
            }
        }
        public float DelayTime
        {
            get => drive != null ? drive.DelayTime : -1;
            set { if (drive != null) drive.DelayTime = value;
                onPropertyChanged("DelayTime");
                onPropertyChanged("ActivationAfterShutdown");
            }
        }
        public float Hysteresis
        {
            get => drive != null ? drive.Hysteresis : -1;
            // Hysteresis raises no notification of its own; its binding picks up the drive's value
            // on the next full refresh.
            set { if (drive != null) drive.Hysteresis = value; }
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
