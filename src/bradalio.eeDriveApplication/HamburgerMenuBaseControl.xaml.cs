/*
 * Hosts a hamburger menu whose bindings run against a private HamburgerViewmodel, which is set as
 * the root grid's DataContext. The Drive and LicenseViewModel dependency properties are the public
 * inputs: their change callbacks copy each new value into that view model. Invoking a menu item
 * makes that item the menu's displayed content.
 */
using bradalio.Communication;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für HamburgerMenuBaseControl.xaml
    /// </summary>
    public partial class HamburgerMenuBaseControl : UserControl
    {
        /// <summary>
        /// Created in the constructor after InitializeComponent; the change callbacks below write
        /// into it, so it must exist before either property changes.
        /// </summary>
        private HamburgerViewmodel viewModel;

        #region Dependency Properties
        public static readonly DependencyProperty DriveProperty =
            DependencyProperty.Register("Drive", typeof(IDriveCommunication), typeof(HamburgerMenuBaseControl), new PropertyMetadata(updateProperty));

        public IDriveCommunication Drive
        {
            get { return (IDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HamburgerMenuBaseControl;
            if (e.NewValue != null)
            {
                // Setting the view model's Drive also resets its SelectedIndex to 0, so every
                // drive change, including a reset to null, returns the menu to its first item.
                control.viewModel.Drive = e.NewValue as IDriveCommunication;
            }
            else
            {
                control.viewModel.Drive = null;
            }
        }

        private void HamburgerMenuControl_OnItemInvoked(object sender, HamburgerMenuItemInvokedEventArgs e)
        {
            // The invoked item object itself, not a separate view, becomes the menu's Content.
            HamburgerMenuControl.Content = e.InvokedItem;
        }

        public static readonly DependencyProperty LicenseViewModelProperty =
            DependencyProperty.Register("LicenseViewModel", typeof(LicenseViewModel), typeof(HamburgerMenuBaseControl), new PropertyMetadata(updateViewModel));

        public LicenseViewModel LicenseViewModel
        {
            get { return (LicenseViewModel)GetValue(LicenseViewModelProperty); }
            set { SetValue(LicenseViewModelProperty, value); }
        }

        private static void updateViewModel(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HamburgerMenuBaseControl;
            if (e.NewValue != null)
            {
                control.viewModel.LicenseViewModel = e.NewValue as LicenseViewModel;
            }
            else
            {
                control.viewModel.LicenseViewModel = null;
            }
        }
        #endregion

        public HamburgerMenuBaseControl()
        {
            this.InitializeComponent();
            viewModel = new HamburgerViewmodel();
            rootGrid.DataContext = viewModel;
        }
    }
}
