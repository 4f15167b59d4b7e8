/*
 * Keeps an observable list of the drive's active errors, each turned into a localized description,
 * and offers commands to reset them and to close the view. Assigning eeDrive subscribes to the
 * drive's reset and state events and rebuilds the list. A reset event rebuilds the list again on
 * the UI thread, and a state change re-evaluates whether the reset command is allowed. Codes
 * missing from the fixed lookup table get a generic unknown-error text with the code appended, and
 * closing only raises RequestClose.
 */
using bradalio.Communication;
using bradalio.Language.Properties;
using log4net;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// ViewModel class for the <see cref="ErrorViewControl">ErrorViewControl.xaml</see>
    /// </summary>
    public class ErrorViewModel : BaseViewModel
    {
        /// <summary>
        /// The dictionary for mapping the integer error code to its description
        /// </summary>
        private Dictionary<int, ErrorDescription> errorDictionary;

        /// <summary>
        /// The drive
        /// </summary>
        private eeDriveCommunication drive;

        /// <summary>
        /// The list of errors
        /// </summary>
        private ObservableCollection<ErrorDescription> errors;

        /// <summary>
        /// logger for information purposes
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Command that resets all active errors
        /// </summary>
        public StandardCommand DeleteErrorsCommand { get; }

        /// <summary>
        /// Command that closes the flyout
        /// </summary>
        public StandardCommand CloseCommand { get; }

        /// <summary>
        /// Raised when the view should be closed
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        /// Constructor
        /// </summary>
        public ErrorViewModel()
        {
            // The lookup table is filled before any drive can be assigned, since updateErrors
            // reads it on every assignment.
            logger = LogManager.GetLogger(typeof(ErrorViewModel));

            // isConnected acts as the can-execute check for deleting errors, and that check is
            // re-raised whenever the drive or its state changes.
            DeleteErrorsCommand = new StandardCommand(isConnected, deleteErrors);
            CloseCommand = new StandardCommand(null, closeFlyout);

            errorDictionary = new Dictionary<int, ErrorDescription>();
            initErrorDictionary();
            errors = new ObservableCollection<ErrorDescription>();
        }

        private void closeFlyout(object obj)
        {
            // The null-conditional invoke means closing does nothing when no handler is attached.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets all active errors
        /// </summary>
        private void deleteErrors(object obj)
        {
            // Relies on isConnected having allowed the command, which requires a drive.
            bool success = eeDrive.ResetErrors();
            logger.Info("Deleting errors: " + success);
            // The outcome is shown as a modal message with a single affirmative button; the error
            // list is not rebuilt here but through the ErrorsResetted event.
            if (success)
            {
                DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.DeleteErrorsString,
                            Resources.DeleteErrorsSuccessString, MessageDialogStyle.Affirmative);
            }
            else
            {
                DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.DeleteErrorsString,
                            Resources.DeleteErrorsFailedString, MessageDialogStyle.Affirmative);
            }
        }

        private bool isConnected(object arg)
        {
            // Only the Running and Stopped states count as connected; a null drive or any other
            // state disables the reset command.
            return eeDrive != null && (eeDrive.CurrentState == State.Running || eeDrive.CurrentState == State.Stopped);
        }

        /// <summary>
        /// Sets and gets the drive object
        /// </summary>
        public eeDriveCommunication eeDrive
        {
            get
            {
                return drive;
            }

            set
            {
                // The old drive is unsubscribed first so its events no longer reach this view
                // model. Assigning the same drive again unsubscribes and resubscribes, which
                // leaves one handler each.
                if (drive != null)
                {
                    drive.ErrorsResetted -= Drive_ErrorsResetted;
                    drive.StateChanged -= Drive_StateChanged;
                }
                drive = value;
                if (drive != null)
                {
                    drive.ErrorsResetted += Drive_ErrorsResetted;
                    drive.StateChanged += Drive_StateChanged;
                }
                // Runs for null too, which just clears the list.
                updateErrors();
                DeleteErrorsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// State changes only affect whether reset is allowed, so the list itself is not rebuilt
        /// here.
        /// </summary>
        private void Drive_StateChanged(object sender, EventArgs e)
        {
            DeleteErrorsCommand.RaiseCanExecuteChanged();
        }

        private void Drive_ErrorsResetted(object sender, EventArgs e)
        {
            // Invoke marshals the rebuild onto the UI thread, where the bound ObservableCollection
            // has to be changed, and blocks the raising thread until it finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                updateErrors();
            }));
        }

        /// <summary>
        /// Updates the observable collection to the actual state of the drive
        /// </summary>
        private void updateErrors()
        {
            // The same collection instance is cleared and refilled, so bound views see the change
            // through its collection notifications.
            errors.Clear();
            if (drive != null)
            {
                // GetErrors is queried on every rebuild, and a code reported twice produces two
                // entries.
                foreach (int errorCode in drive.GetErrors())
                {
                    if (errorDictionary.ContainsKey(errorCode))
                    {
                        errors.Add(errorDictionary[errorCode]);
                    }
                    else
                    {
                        // For example code 99, which is not in the table, yields the unknown-error
                        // text followed by "99".
                        errors.Add(new ErrorDescription(errorCode, Resources.Errors_UnknownString + errorCode.ToString()));
                    }
                }
            }
            // Errors keeps the same instance, so this notification only makes bindings re-read the
            // property.
            onPropertyChanged(nameof(Errors));
        }

        /// <summary>
        /// List with all active errors
        /// </summary>
        public ObservableCollection<ErrorDescription> Errors
        {
            get { return errors; }
        }


        /// <summary>
        /// Initializes the <see cref="errorDictionary"/> with all known error descriptions
        /// </summary>
        private void initErrorDictionary()
        {
            // Each key is a code as returned by GetErrors, and its ErrorDescription is built with
            // that key plus one; for example, key 2 holds 3. The texts are read from Resources
            // once here, so they follow the culture set at startup, and Add throws on a repeated
            // key.
            errorDictionary.Add(2, new ErrorDescription(3, Resources.Errors_ExcessiveTemperatureMotorString));
            errorDictionary.Add(3, new ErrorDescription(4, Resources.Errors_TemperaturePowerElectronicsString));
            errorDictionary.Add(4, new ErrorDescription(5, Resources.Errors_SincosSupplyString));
            errorDictionary.Add(5, new ErrorDescription(6, Resources.Errors_SincosCommunicationString));
            errorDictionary.Add(6, new ErrorDescription(7, Resources.Errors_SincosTrackSignalString));
            errorDictionary.Add(7, new ErrorDescription(8, Resources.Errors_ResolverTrackSignalString));
            errorDictionary.Add(8, new ErrorDescription(9, Resources.Errors_5VElectronicPowerSupplyString));
            errorDictionary.Add(9, new ErrorDescription(10, Resources.Errors_12VElectronicPowerSupplyString));
            errorDictionary.Add(10, new ErrorDescription(11, Resources.Errors_24VElectronicPowerSupplyString1));
            errorDictionary.Add(12, new ErrorDescription(13, Resources.Errors_OffsetCurrentMeasurementString));
            errorDictionary.Add(13, new ErrorDescription(14, Resources.Errors_ExcessCurrentIntermediateCircuitString));
            errorDictionary.Add(14, new ErrorDescription(15, Resources.Errors_UndervoltageIntermediateCircuitString));
            errorDictionary.Add(15, new ErrorDescription(16, Resources.Errors_OvervoltageIntermediateCircuitString));
            errorDictionary.Add(16, new ErrorDescription(17, Resources.Errors_SincosTrackSignalString));
            errorDictionary.Add(18, new ErrorDescription(19, Resources.Errors_I2TMotorString));
            errorDictionary.Add(19, new ErrorDescription(20, Resources.Errors_I2TControllerString));
            errorDictionary.Add(25, new ErrorDescription(26, Resources.Errors_I2T80String));
            errorDictionary.Add(26, new ErrorDescription(27, Resources.Errors_Temperature5MaximumString));
            errorDictionary.Add(27, new ErrorDescription(28, Resources.Errors_TemperatureAmplifier5MaximumString));
            errorDictionary.Add(28, new ErrorDescription(29, Resources.Errors_DragErrorMonitoringString));
            errorDictionary.Add(30, new ErrorDescription(31, Resources.Errors_EndswitchErrorString));
            errorDictionary.Add(34, new ErrorDescription(35, Resources.Errors_TimeoutFastStopString));
            errorDictionary.Add(35, new ErrorDescription(36, Resources.Errors_ReferenceRunString));
            errorDictionary.Add(39, new ErrorDescription(40, Resources.Errors_MotorIdentificationString));
            errorDictionary.Add(42, new ErrorDescription(43, Resources.Errors_UnknownCommandString));
            errorDictionary.Add(43, new ErrorDescription(44, Resources.Errors_JumpTargetString));
            errorDictionary.Add(54, new ErrorDescription(55, Resources.Errors_CanCommunicationString));
            errorDictionary.Add(55, new ErrorDescription(56, Resources.Errors_RS232CommunicationString));
            errorDictionary.Add(56, new ErrorDescription(57, Resources.Errors_PositionDataString));
            errorDictionary.Add(57, new ErrorDescription(58, Resources.Errors_OperatingModeString));
            errorDictionary.Add(59, new ErrorDescription(60, Resources.Errors_PositionPreCalculatingString));
            errorDictionary.Add(61, new ErrorDescription(62, Resources.Errors_StackOverflowString));
            errorDictionary.Add(62, new ErrorDescription(63, Resources.Errors_CheckSumString));
            errorDictionary.Add(63, new ErrorDescription(64, Resources.Errors_IntializationString));
        }
    }
}
