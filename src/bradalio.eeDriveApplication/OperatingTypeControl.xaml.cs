/*
 * Hosts the operating type editor. The constructor creates an OperatingTypeViewModel and sets it
 * as the grid's data context. The Drive dependency property passes each newly assigned drive, or
 * null, through to that view model, whose bindings then refresh.
 */
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public partial class OperatingTypeControl : UserControl
    {
        /// <summary>
        /// The registered callback is what couples this control to its view model; setting Drive
        /// from XAML or code goes through it.
        /// </summary>
        public static readonly DependencyProperty DriveProperty = DependencyProperty.Register("Drive", typeof(Communication.eeDriveCommunication), typeof(OperatingTypeControl), new PropertyMetadata(updateProperty));
        private OperatingTypeViewModel viewModel;
        public OperatingTypeControl()
        {
            InitializeComponent();
            viewModel = new OperatingTypeViewModel();
            grid.DataContext = viewModel;
        }

        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return (bradalio.Communication.eeDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (OperatingTypeControl)d;
            if (e.NewValue != null)
            {
                control.viewModel.Drive = (bradalio.Communication.eeDriveCommunication)e.NewValue;
            }
            else
            {
                control.viewModel.Drive = null;
            }
        }
    }
}
