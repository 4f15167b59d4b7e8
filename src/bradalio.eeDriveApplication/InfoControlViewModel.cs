/*
 * Presents information read from a connected drive and runs the resolver offset detection. Most
 * getters query the drive on each read and fall back to a fixed default when no drive is set, so
 * the Drive setter announces a change of every property at once. The six license visibilities
 * query the license manager with the controller serial number, and NoLicenseAvailable is built
 * from those six. Offset detection asks for confirmation, waits for the controller to be disabled,
 * then detects, waits, saves and reports the result.
 */
using bradalio.Communication;
using bradalio.Language.Properties;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace bradalio.eeDriveApplication
{
    class InfoControlViewModel : BaseViewModel
    {
        IDriveCommunication drive;

        /// <summary>
        /// Shared by the confirmation dialogs; the constructor fills its button captions from the
        /// resources.
        /// </summary>
        MetroDialogSettings settings = new MetroDialogSettings();

        readonly StandardCommand offsetDetectionCommand;
        public InfoControlViewModel()
        {
            // The command can run only while a drive is set; the Drive setter calls
            // RaiseCanExecuteChanged so the command's enabled state follows.
            offsetDetectionCommand = new StandardCommand((obj) => drive != null, newOffsetDetection);

            settings.AffirmativeButtonText = Resources.OKString;
            settings.NegativeButtonText = Resources.CancelString;
        }

        public StandardCommand OffsetDetectionCommand { get => offsetDetectionCommand; }

        private void newOffsetDetection(object obj)
        {
            if (drive != null)
            {
                // Any answer on the warning other than the affirmative one ends the method without
                // touching the drive.
                if (DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ResolverOffsetString, Resources.ResolverOffsetWarningString, MessageDialogStyle.AffirmativeAndNegative, settings) == MessageDialogResult.Affirmative)
                {
                    // The release state is queried again after each affirmative answer, so the
                    // loop ends only when the controller reports not released, or when the user
                    // declines, which returns without detection.
                    while (drive.IsControllerReleased())
                    {
                        if (DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ResolverOffsetString, Resources.DisableControllerString, MessageDialogStyle.AffirmativeAndNegative, settings) != MessageDialogResult.Affirmative)
                        {
                            return;
                        }
                    }
                    if (drive.DetectOffset())
                    {
                        // On success, the thread running the command is blocked for 3 seconds
                        // before Save is called; the dialogs are modal and synchronous through
                        // ShowModalMessageExternal.
                        Thread.Sleep(3000);
                        drive.Save();
                        DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ResolverOffsetString, Resources.ResolverOffsetSuccessString);
                    }
                    else
                    {
                        // A failed detection is only reported; nothing is saved.
                        DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ResolverOffsetString, Resources.ResolverOffsetFailedString);
                    }
                }
            }
        }

        public IDriveCommunication Drive
        {
            get => drive;
            set
            {
                drive = value;
                // An empty property name marks every property as changed, so all getters below
                // either re-read the new drive or return their defaults.
                onPropertyChanged("");
                offsetDetectionCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Reads the serial number from the drive on every access; -1 stands for no drive here, as
        /// in SerialnumberController.
        /// </summary>
        public int SerialnumberEEDrive
        {
            get
            {
                if (drive != null)
                {
                    return drive.GetSerialnumbereepos();
                }
                return -1;
            }
        }

        public int SerialnumberController
        {
            get
            {
                if (drive != null)
                {
                    return drive.GetSerialnumber();
                }
                return -1;
            }
        }
        public string ComPort
        {
            get
            {
                if (drive != null)
                {
                    return drive.Port;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Without a drive, the getter reports LimitSwitch.NONE and the setter discards the value.
        /// </summary>
        public LimitSwitch LimitSwitch
        {
            get
            {
                if (drive != null)
                {
                    return drive.LimitSwitch;
                }
                return LimitSwitch.NONE;
            }
            set
            {
                if (drive != null)
                {
                    drive.LimitSwitch = value;
                }
            }
        }

        public string OperationTime
        {
            get
            {
                if (drive != null)
                {
                    // Example: 90061 seconds are 1 day, 1 hour, 1 minute and 1 second; TotalHours
                    // truncated gives 25, so the text is "25:01:01". Hours are not wrapped at 24
                    // and may exceed two digits.
                    var operationTime = TimeSpan.FromSeconds(drive.GetOperationTime());
                    return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)operationTime.TotalHours, operationTime.Minutes, operationTime.Seconds);
                }
                // Without a drive the text is "0", not a zero time in the hh:mm:ss form.
                return "0";
            }
        }
        /// <summary>
        /// This property and the five below each map one license type to Visible or Collapsed; with
        /// no drive all six are Collapsed, because hasLicense returns false.
        /// </summary>
        public Visibility License1Available
        {
            get
            {
                if (!hasLicense(LicenseType.LicenseModule1))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility License2Available
        {
            get
            {
                if (!hasLicense(LicenseType.LicenseModule2))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility License3Available
        {
            get
            {
                if (!hasLicense(LicenseType.LicenseModule3))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility License4Available
        {
            get
            {
                if (!hasLicense(LicenseType.LicenseModule4))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility License5Available
        {
            get
            {
                if (!hasLicense(LicenseType.LicenseModule5))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility License6Available
        {
            get
            {
                if (!hasLicense(LicenseType.LicenseModule6))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility NoLicenseAvailable
        {
            get
            {
                // Visible only when none of the six modules is licensed, which also holds with no
                // drive; a single licensed module, say module 3, collapses it. Each evaluation
                // runs six license lookups.
                if (License1Available == Visibility.Collapsed && License2Available == Visibility.Collapsed && License3Available == Visibility.Collapsed && License4Available == Visibility.Collapsed && License5Available == Visibility.Collapsed && License6Available == Visibility.Collapsed)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #region private stuff
        private bool hasLicense(LicenseType type)
        {
            if (drive != null)
            {
                // Licenses are keyed by the controller serial number from GetSerialnumber, not by
                // GetSerialnumbereepos, converted to a string; the drive is queried again on every
                // call.
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), type);
            }
            return false;
        }
        #endregion
    }
}
