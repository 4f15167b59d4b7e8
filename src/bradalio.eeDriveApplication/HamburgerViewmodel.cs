/*
 * Holds the hamburger menu's state and raises change notifications for its bindings: the current
 * drive, whether a drive is present, the selected entry and the license view model.
 */
using bradalio.Communication;

namespace bradalio.eeDriveApplication
{
    class HamburgerViewmodel : BaseViewModel
    {
        private bool errorExists = false;

        public bool ErrorExists
        {
            get { return errorExists; }
        }

        private IDriveCommunication drive = null;

        public IDriveCommunication Drive
        {
            get => drive;
            set
            {
                drive = value;
                onPropertyChanged("Drive");
                // IsDriveAvailable is derived from drive and has no setter, so its notification
                // has to be raised here.
                onPropertyChanged("IsDriveAvailable");
                // SelectedIndex is an auto-property without its own notification, so the reset to
                // the first item is announced manually on the next line.
                SelectedIndex = 0;
                onPropertyChanged("SelectedIndex");
            }
        }
        public int SelectedIndex { get; set; }
        public bool IsDriveAvailable { get => drive != null; }

        public HamburgerViewmodel()
        {

        }

        private LicenseViewModel licenseViewModel;
        public LicenseViewModel LicenseViewModel
        {
            get => licenseViewModel;
            set
            {
                licenseViewModel = value;
                onPropertyChanged("LicenseViewModel");
            }
        }
    }
}
