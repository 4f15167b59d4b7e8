/*
 * Main window code-behind: binds a MainViewModel and registers the window for dialogs raised by
 * its license view model. It also opens the language dialog and disconnects before closing.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaction logic for MainWindow1.xaml
    /// </summary>
    public partial class MainWindow1 : MetroWindow
    {
        public MainWindow1()
        {
            InitializeComponent();
            viewModel = new MainViewModel();
            DataContext = viewModel;
            // Registering lets DialogCoordinator calls that pass the license view model as context
            // find this window.
            DialogParticipation.SetRegister(loginButton, viewModel.LicenseViewModel);
        }

        private MainViewModel viewModel;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CustomDialog(this.MetroDialogOptions)
            {
                Title = bradalio.Language.Properties.Resources.ChangeLanguageString
            };
            // The view model gets a callback that hides this dialog when it is done.
            dialog.Content = new ChangeLanguageWindow() { DataContext = new ChangeLanguageViewModel(() => { DialogManager.HideMetroDialogAsync(this, dialog); }) };
            DialogManager.ShowMetroDialogAsync(this, dialog);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (viewModel.IsConnected)
            {
                // Disconnects an open connection before the window closes.
                viewModel.DisconnectCommand.Execute(null);
            }
            base.OnClosing(e);
        }
    }
}
