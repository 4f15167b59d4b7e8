/*
 * Lets the user choose operating type, control type and control input for the connected drive. It
 * reports whether licence modules 2 and 3 are present, and their overlays are shown while a module
 * is missing. Without a drive the getters return TwoStage, Rotation and AI0 and the setters do
 * nothing. A drive swap or a ValuesResetted event refreshes every binding.
 */
using System.Windows;

namespace bradalio.eeDriveApplication
{
    public class OperatingTypeViewModel : BaseViewModel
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

        #region Properties

        public bradalio.Communication.OperatingType OperatingType
        {
            get => drive != null ? drive.OperatingType : Communication.OperatingType.TwoStage;
            // Setting the operating type raises an empty-name notification, so
            // ContinuousTypeVisible, which is derived from it, is re-read; ControlType raises the
            // same notification.
            set { if (drive != null) { drive.OperatingType = value; onPropertyChanged(""); } }
        }

        public bradalio.Communication.ControlType ControlType
        {
            get => drive != null ? drive.ControlType : Communication.ControlType.Rotation;
            set { if (drive != null) { drive.ControlType = value; onPropertyChanged(""); } }
        }

        public bradalio.Communication.ControlInput ControlInput
        {
            get => drive != null ? drive.ControlInput : Communication.ControlInput.AI0;
            // ControlInput raises only its own name, so no other property re-reads after a change
            // of input.
            set { if (drive != null) { drive.ControlInput = value; onPropertyChanged("ControlInput"); } }
        }

        public Visibility ContinuousTypeVisible {
            // Collapsed rather than Hidden, so continuous-mode fields take no layout space unless
            // OperatingType is Continuous; without a drive the default TwoStage keeps them
            // collapsed.
            get => OperatingType == Communication.OperatingType.Continuous ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region License
        public bool License2Available
        {
            get
            {
                if (drive == null) return false;
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), LicenseType.LicenseModule2);
            }
        }

        public bool License3Available
        {
            get
            {
                if (drive == null) return false;
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), LicenseType.LicenseModule3);
            }
        }

        /// <summary>
        /// The overlay shows whenever License2Available is false, which also covers the case where
        /// no drive is set.
        /// </summary>
        public Visibility License2DialogVisible => License2Available ? Visibility.Hidden : Visibility.Visible;

        public Visibility License3DialogVisible => License3Available ? Visibility.Hidden : Visibility.Visible;
        #endregion

        private void Drive_ValuesResetted(object sender, System.EventArgs e)
        {
            onPropertyChanged("");
        }
    }
}
