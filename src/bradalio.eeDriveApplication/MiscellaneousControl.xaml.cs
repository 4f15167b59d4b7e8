/*
 * Hosts the miscellaneous settings editor. The constructor builds a MiscellaneousViewModel and
 * sets it as the grid's data context. The Drive dependency property hands each new drive, or null,
 * to that view model, which also re-evaluates its offset detection command at that point.
 */
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public partial class MiscellaneousControl : UserControl
    {
        /// <summary>
        /// Forwarding runs from this property's change callback, so the view model never reads the
        /// control's Drive itself.
        /// </summary>
        public static readonly DependencyProperty DriveProperty = DependencyProperty.Register("Drive", typeof(Communication.eeDriveCommunication), typeof(MiscellaneousControl), new PropertyMetadata(updateProperty));
        private MiscellaneousViewModel viewModel;
        public MiscellaneousControl()
        {
            InitializeComponent();
            viewModel = new MiscellaneousViewModel();
            grid.DataContext = viewModel;

        }

        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return (bradalio.Communication.eeDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MiscellaneousControl)d;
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
