using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    public partial class TowStageControl : UserControl
    {
        public static readonly DependencyProperty DriveProperty = DependencyProperty.Register("Drive", typeof(Communication.eeDriveCommunication), typeof(TowStageControl), new PropertyMetadata(updateProperty));
        private TwoStageViewModel viewModel;
        public TowStageControl()
        {
            InitializeComponent();
            viewModel = new TwoStageViewModel();
            grid.DataContext = viewModel;
        }

        public bradalio.Communication.eeDriveCommunication Drive
        {
            get { return (bradalio.Communication.eeDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dependencyClass = (TowStageControl)d;
            if (e.NewValue != null)
            {
                dependencyClass.viewModel.Drive = (bradalio.Communication.eeDriveCommunication)e.NewValue;
            }
            else
            {
                dependencyClass.viewModel.Drive = null;
            }
        }
    }
}
