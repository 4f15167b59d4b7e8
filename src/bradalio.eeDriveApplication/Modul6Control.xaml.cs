/*
 * Hosts a Modul6ViewModel inside the control and hands it whichever drive is bound to the
 * control's Drive dependency property, including null when the binding clears it.
 */
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public partial class Modul6Control : UserControl
    {
        public static readonly DependencyProperty DriveProperty = DependencyProperty.Register("Drive", typeof(Communication.eeDriveCommunication), typeof(Modul6Control), new PropertyMetadata(updateProperty));
        private Modul6ViewModel viewModel;
        public Modul6Control()
        {
            InitializeComponent();
            viewModel = new Modul6ViewModel();
            // Only the inner grid gets the view model as DataContext, so the control's own
            // DataContext still comes from its parent, where a binding on Drive is resolved.
            grid.DataContext = viewModel;
        }

        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return (bradalio.Communication.eeDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Modul6Control)d;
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
