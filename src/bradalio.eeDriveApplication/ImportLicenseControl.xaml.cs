/*
 * Code-behind for the license import view; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für ImportLicenseControl.xaml
    /// </summary>
    public partial class ImportLicenseControl : UserControl
    {
        public ImportLicenseControl()
        {
            this.InitializeComponent();
        }
    }
}
