/*
 * Displays drive information through an InfoControlViewModel that it creates and sets as the
 * grid's DataContext. The Drive dependency property is the only input: its change callback hands
 * each new drive, or null, to the view model, which then refreshes all of its bindings.
 */
using bradalio.Communication;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für InfoControl.xaml
    /// </summary>
    public partial class InfoControl : UserControl
    {
        InfoControlViewModel viewModel;

        public static readonly DependencyProperty DriveProperty =
            DependencyProperty.Register("Drive", typeof(IDriveCommunication), typeof(InfoControl), new PropertyMetadata(updateProperty));

        public IDriveCommunication Drive
        {
            get { return (IDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        /// <summary>
        /// Runs on every change of Drive, including a reset to null, which makes the view model
        /// show its no-drive defaults.
        /// </summary>
        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var infocontrol = d as InfoControl;
            if (e.NewValue != null)
                infocontrol.viewModel.Drive = e.NewValue as IDriveCommunication;
            else
                infocontrol.viewModel.Drive = null;
        }

        public InfoControl()
        {
            this.InitializeComponent();
            viewModel = new InfoControlViewModel();
            grid.DataContext = viewModel;
        }
    }
}
