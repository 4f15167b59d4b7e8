/*
 * Hosts the acceleration and braking editor. The constructor builds a private
 * AccelerationViewModel and makes it the data context of the inner grid, so the XAML binds to the
 * view model rather than to the control. Each value assigned to the Drive dependency property is
 * forwarded into that view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public partial class AccelerationControl : UserControl
    {
        /// <summary>
        /// The change callback registered here is the only route by which a drive reaches the view
        /// model; assigning the value it already holds raises no callback.
        /// </summary>
        public static readonly DependencyProperty DriveProperty = DependencyProperty.Register("Drive", typeof(Communication.eeDriveCommunication), typeof(AccelerationControl), new PropertyMetadata(updateProperty));
        private AccelerationViewModel viewModel;
        public AccelerationControl()
        {
            InitializeComponent();
            viewModel = new AccelerationViewModel();
            grid.DataContext = viewModel;
        }

        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return (bradalio.Communication.eeDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AccelerationControl)d;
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
