/*
 * Backs the miscellaneous settings view: the brake release and lock delays of the connected drive,
 * a command that runs resolver offset detection, and the licence module 3 check. The delay
 * properties pass through to the drive, returning -1 and ignoring writes while no drive is set.
 * Assigning Drive swaps the ValuesResetted subscription, refreshes all bindings and asks the
 * command to re-query whether it can run.
 */
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace bradalio.eeDriveApplication
{
    class MiscellaneousViewModel : BaseViewModel
    {
        private readonly StandardCommand offsetDetectionCommand;

        public MiscellaneousViewModel()
        {
            // The command is enabled exactly when a drive is present. The Drive setter calls
            // RaiseCanExecuteChanged, so a button bound to the command updates when a drive
            // arrives or leaves.
            offsetDetectionCommand = new StandardCommand(obj =>
            {
                if (drive == null) return false;
                return true;
            }, newOffsetDetection);
        }

        /// <summary>
        /// Waits for DetectOffset to return, then reports its boolean result in a modal message
        /// under the resolver offset title. The null check repeats the command's guard in case this
        /// runs without going through CanExecute.
        /// </summary>
        private void newOffsetDetection(object obj)
        {
            if(drive!=null) {
                if (drive.DetectOffset())
                    DialogCoordinator.Instance.ShowModalMessageExternal(this, Language.Properties.Resources.ResolverOffsetString, Language.Properties.Resources.ResolverOffsetSuccessString,MessageDialogStyle.Affirmative);
                else DialogCoordinator.Instance.ShowModalMessageExternal(this, Language.Properties.Resources.ResolverOffsetString, Language.Properties.Resources.ResolverOffsetFailedString,MessageDialogStyle.Affirmative);
            }
        }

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
                offsetDetectionCommand.RaiseCanExecuteChanged();
            }
        }

        public StandardCommand OffsetDetectionCommand
        {
            get { return offsetDetectionCommand; }
        }

        #region License
        public bool LicenseAvailable
        {
            get
            {
                if (drive == null) return false;
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), LicenseType.LicenseModule3);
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

        public float DelayReleaseTime
        {
            get => drive != null ? drive.BrakeDelayReleaseTime : -1;
            set { if (drive != null) drive.BrakeDelayReleaseTime = value; }
        }
        public float DelayLockTime
        {
            get => drive != null ? drive.BrakeDelayLockTime : -1;
            set { if (drive != null) drive.BrakeDelayLockTime = value; }
        }

        private void Drive_ValuesResetted(object sender, System.EventArgs e)
        {
            onPropertyChanged("");
        }
    }
}
