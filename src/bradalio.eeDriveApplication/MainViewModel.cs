/*
 * Lets the user pick a serial port, opens the drive on it away from the UI thread and publishes it
 * through Drive only when opening did not end in Error. Every command's enabled state comes from
 * the drive field and its connection state, so Drive's setter and the StateChanged handler both
 * re-raise CanExecuteChanged whenever either can change. Disconnecting, saving and restoring
 * defaults all act on that field, and the dialogs go through the MahApps DialogCoordinator with
 * this view model as context.
 */
using bradalio.Communication;
using bradalio.Language.Properties;
using log4net;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// The view model of the main window: connects the drive and runs the jobs on the whole drive
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private eeDriveCommunication drive;

        private readonly ILog logger;

        /// <summary>
        /// Button texts for the yes/no question in reset, filled in by the constructor.
        /// </summary>
        private readonly MetroDialogSettings settings = new MetroDialogSettings();

        public MainViewModel()
        {
            logger = LogManager.GetLogger(typeof(MainViewModel));
            settings.AffirmativeButtonText = Resources.OKString;
            settings.NegativeButtonText = Resources.CancelString;

            LicenseViewModel = new LicenseViewModel();
            // Connect stays enabled while there is no drive or its state is Connecting,
            // NotConnected or Error; Disconnect needs only a drive object, so it stays enabled
            // even after the connection has failed.
            ConnectCommand = new StandardCommand(obj => !IsConnected, async obj => await connect());
            DisconnectCommand = new StandardCommand(obj => drive != null, disconnect);
            SaveCommand = new StandardCommand(obj => IsConnected, save);
            ResetCommand = new StandardCommand(obj => IsConnected, async obj => await reset());
        }

        public LicenseViewModel LicenseViewModel { get; }

        public StandardCommand ConnectCommand { get; }

        public StandardCommand DisconnectCommand { get; }

        public StandardCommand SaveCommand { get; }

        public StandardCommand ResetCommand { get; }

        /// <summary>
        /// The connected drive, null while there is none
        /// </summary>
        public eeDriveCommunication Drive
        {
            get => drive;
            // Moves the StateChanged subscription from the old drive to the new one, so at most
            // one drive notifies this view model, then refreshes all bindings with an empty
            // property name and re-evaluates all four commands.
            private set
            {
                if (drive != null)
                {
                    drive.StateChanged -= Drive_StateChanged;
                }
                drive = value;
                if (drive != null)
                {
                    drive.StateChanged += Drive_StateChanged;
                }
                onPropertyChanged("");
                ConnectCommand.RaiseCanExecuteChanged();
                DisconnectCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
                ResetCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsConnected
        {
            // Running counts as connected, since it only means a command is under way on an open
            // port.
            get => drive != null && (drive.CurrentState == State.Running || drive.CurrentState == State.Stopped);
        }

        /// <summary>
        /// The state of the connection as text
        /// </summary>
        public string StateText
        {
            get
            {
                // With no drive the text is that of NotConnected.
                switch (drive?.CurrentState ?? State.NotConnected)
                {
                    case State.NotConnected:
                        return Resources.StateNotConnectedString;
                    case State.Connecting:
                        return Resources.StateConnectingString;
                    case State.Running:
                        return Resources.StateMessagingString;
                    case State.Stopped:
                        return Resources.StateConnectedString;
                    case State.Error:
                        return Resources.StateErrorString;
                    default:
                        return Resources.StateUnknownString;
                }
            }
        }

        /// <summary>
        /// Disconnect is not re-raised here because its condition depends only on whether drive is
        /// null, which a state change does not alter.
        /// </summary>
        private void Drive_StateChanged(object sender, EventArgs e)
        {
            onPropertyChanged(nameof(StateText));
            ConnectCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
            ResetCommand.RaiseCanExecuteChanged();
        }

        private async Task connect()
        {
            string[] comPorts = SerialPort.GetPortNames();
            if (comPorts.Length == 0)
            {
                DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ConnectEedriveString, Resources.NoComPortFoundString);
                return;
            }

            CustomDialog dialog = new CustomDialog
            {
                Title = Resources.ChooseComPortString
            };
            // The callback closes the dialog; its task is discarded because connect resumes on the
            // dialog's unloading, awaited below.
            ChooseComPortViewModel chooseComPortViewModel = new ChooseComPortViewModel(() => { _ = DialogCoordinator.Instance.HideMetroDialogAsync(this, dialog); })
            {
                ComPorts = comPorts
            };
            dialog.Content = new ChooseComPortWindow
            {
                DataContext = chooseComPortViewModel
            };
            await DialogCoordinator.Instance.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            // A false DialogResult ends connecting without touching the current drive.
            if (!chooseComPortViewModel.DialogResult)
            {
                return;
            }

            eeDriveCommunication newDrive = new eeDriveCommunication(chooseComPortViewModel.SelectedPort);
            // Open talks to the port synchronously, so it runs on the thread pool to keep the
            // window responsive; no StateChanged handler is attached yet, so StateText keeps
            // showing the old drive's state until Drive is set.
            await Task.Run(() => newDrive.Open());
            logger.Info("Connecting to " + newDrive.Port + ": " + newDrive.CurrentState);
            if (newDrive.CurrentState == State.Error)
            {
                // A drive that failed to open is disposed here and never reaches Drive, so the
                // previous value stays.
                newDrive.Dispose();
                DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ConnectEedriveString, Resources.ConnectionErrorOccuredString);
                return;
            }
            Drive = newDrive;
        }

        private void disconnect(object obj)
        {
            eeDriveCommunication oldDrive = drive;
            // Clearing Drive first detaches the StateChanged handler and disables the commands
            // before the port is closed and disposed.
            Drive = null;
            oldDrive.Close();
            oldDrive.Dispose();
        }

        private void save(object obj)
        {
            bool success = drive.Save();
            logger.Info("Saving parameters: " + success);
            DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.SaveParameterString,
                success ? Resources.SaveParameterSuccessString : Resources.SaveParameterFailedString);
        }

        private async Task reset()
        {
            // Restoring defaults runs only after the user confirms with the affirmative button;
            // any other answer does nothing.
            if (DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.RestoreDefaultsString, Resources.ResetQuestionString,
                MessageDialogStyle.AffirmativeAndNegative, settings) == MessageDialogResult.Affirmative)
            {
                bool success = await drive.ResetValues();
                logger.Info("Restoring defaults: " + success);
            }
        }
    }
}
