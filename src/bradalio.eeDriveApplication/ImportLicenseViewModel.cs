/*
 * Backs a license import dialog. It carries the entered serial number and, through its two
 * commands, records whether the user accepted or cancelled before calling the supplied close
 * handler.
 */
using System;

namespace bradalio.eeDriveApplication
{
    class ImportLicenseViewModel : BaseViewModel
    {
        private string serialnumber;

        public bool DialogResult { get; private set; }
        public StandardCommand AcceptCommand { get; }
        public StandardCommand CancelCommand { get; }

        public ImportLicenseViewModel(Action closeHandler)
        {
            this.closeHandler = closeHandler;
            AcceptCommand = new StandardCommand(null, accept);
            CancelCommand = new StandardCommand(null, cancel);
        }

        /// <summary>
        /// DialogResult is set before closeHandler runs, so code reacting to the close can already
        /// read the outcome.
        /// </summary>
        void cancel(object obj)
        {
            DialogResult = false;
            closeHandler.Invoke();
        }

        void accept(object obj)
        {
            DialogResult = true;
            closeHandler.Invoke();
        }

        Action closeHandler;
        public string Serialnumber
        {
            get => serialnumber;
            set
            {
                serialnumber = value;
                onPropertyChanged("Serialnumber");
            }
        }
    }
}
