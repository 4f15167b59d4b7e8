/*
 * Hosts the list of drive errors. The control creates its own ErrorViewModel, binds it to the
 * inner grid and passes on any drive assigned through the Drive dependency property. It closes the
 * enclosing Flyout when the view model asks to close.
 */
using bradalio.Communication;
using System;
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für ErrorViewControl.xaml
    /// </summary>
    public partial class ErrorViewControl : UserControl
    {
        private ErrorViewModel viewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        public ErrorViewControl()
        {
            InitializeComponent();

            viewModel = new ErrorViewModel();
            viewModel.RequestClose += ViewModel_RequestClose;

            // Only the grid gets the view model as DataContext, so the control's own DataContext
            // stays free for binding Drive from outside.
            grid.DataContext = viewModel;
        }

        private void ViewModel_RequestClose(object sender, EventArgs e)
        {
            DependencyObject box = this;

            // The walk starts at the parent and climbs the logical tree to the nearest Flyout; if
            // there is none, the request is ignored.
            do
            {
                box = LogicalTreeHelper.GetParent(box);
            }
            while (box != null && !(box is MahApps.Metro.Controls.Flyout));

            if (box != null)
            {
                (box as MahApps.Metro.Controls.Flyout).IsOpen = false;
            }
        }

        /// <summary>
        /// The eeDrive
        /// </summary>
        public eeDriveCommunication Drive
        {
            get { return (eeDriveCommunication)GetValue(DriveProperty); }
            set { SetValue(DriveProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Drive.This enables animation, styling, binding, etc…
        public static readonly DependencyProperty DriveProperty =
            DependencyProperty.Register("Drive", typeof(eeDriveCommunication), typeof(ErrorViewControl), new PropertyMetadata(updateProperty));

        private static void updateProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ErrorViewControl control = (ErrorViewControl)d;

            if (e.NewValue != null)
            {
                // The view model's eeDrive setter moves the event subscriptions and reloads the
                // error list, so clearing Drive empties the list.
                control.viewModel.eeDrive = (eeDriveCommunication)e.NewValue;
            }
            else
            {
                control.viewModel.eeDrive = null;
            }
        }
    }
}
