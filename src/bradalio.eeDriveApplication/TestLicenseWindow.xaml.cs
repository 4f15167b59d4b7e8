using System.Windows;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Lists the licences that the LicenseManager holds, with their modules
    /// </summary>
    public partial class TestLicenseWindow : Window
    {
        public TestLicenseWindow()
        {
            InitializeComponent();
            // Owning the window keeps it above the main window and closes it with the main window.
            Owner = Application.Current.MainWindow;
            DataContext = LicenseManager.Instance.Licenses;
        }
    }
}
