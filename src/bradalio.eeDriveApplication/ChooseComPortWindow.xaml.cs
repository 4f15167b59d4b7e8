/*
 * Holds the state of a dialog in which the user picks one serial port from a list supplied by the
 * caller. Setting ComPorts preselects its first entry. Accept or cancel records the outcome in
 * DialogResult and then invokes the close handler, so the caller reads DialogResult and
 * SelectedPort after closing.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Interaktionslogik für ChooseComPortWindow.xaml
    /// </summary>
    public partial class ChooseComPortWindow : UserControl
    {
        public ChooseComPortWindow()
        {
            InitializeComponent();
        }
    }

    class ChooseComPortViewModel : BaseViewModel
    {
        private string[] comPorts;
        private string selectedPort;
        private Action closeHandler;

        /// <summary>
        /// Stays false until accept runs, so a dialog closed without accept reads as cancelled.
        /// </summary>
        public bool DialogResult { get; private set; }

        public StandardCommand AcceptCommand { get; }

        public StandardCommand CancelCommand { get; }

        public ChooseComPortViewModel(Action closeHandler)
        {
            this.closeHandler = closeHandler;
            AcceptCommand = new StandardCommand(null, accept);
            CancelCommand = new StandardCommand(null, cancel);
        }

        private void cancel(object obj)
        {
            // The result is set before closeHandler runs, so the caller already sees it while
            // closing.
            DialogResult = false;
            closeHandler.Invoke();
        }

        private void accept(object obj)
        {
            DialogResult = true;
            closeHandler.Invoke();
        }

        public string[] ComPorts
        {
            get
            {
                return comPorts;
            }
            set
            {
                comPorts = value;
                onPropertyChanged(nameof(ComPorts));
                // An empty array selects null; a null array leaves the previous SelectedPort in
                // place.
                if (comPorts != null)
                {
                    SelectedPort = comPorts.Cast<string>().FirstOrDefault();
                }
            }
        }

        public string SelectedPort
        {
            get
            {
                return selectedPort;
            }

            set
            {
                selectedPort = value;
                onPropertyChanged(nameof(SelectedPort));
            }
        }
    }
}
