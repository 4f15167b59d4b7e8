using bradalio.Communication;
using System;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Subclasses set necessaryLicense. Until they do, it holds the LicenseType value 0.
    /// </summary>
    class eeDriveBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// The drive
        /// </summary>
        protected IDriveCommunication drive;

        /// <summary>
        /// The necessary License
        /// </summary>
        protected LicenseType necessaryLicense;

        /// <summary>
        /// Sets and gets the drive for the view model
        /// </summary>
        public IDriveCommunication Drive
        {
            get
            {
                return drive;
            }
            set
            {
                // Unsubscribe first, so a drive that has been replaced stops triggering refreshes
                // here.
                if (drive != null) drive.ValuesResetted -= Drive_ValuesResetted;
                drive = value;
                onPropertyChanged("");
                if (drive != null) drive.ValuesResetted += Drive_ValuesResetted;
            }
        }

        /// <summary>
        /// Checks if the drive has a valid license. 
        /// </summary>
        public bool LicenseAvailable
        {
            get
            {
                if (drive == null)
                    return false;

                // The licence is looked up on every call by the drive's serial number. Nothing is
                // cached.
                return LicenseManager.Instance.HasLicenseForSerialnumber(drive.GetSerialnumber().ToString(), necessaryLicense);
            }
        }

        /// <summary>
        /// Sets the visibility of the overlay
        /// </summary>
        public virtual System.Windows.Visibility LicenseDialogVisible
        {
            get
            {
                // Collapsed also frees the overlay's layout space. Subclasses may override this.
                if (!LicenseAvailable)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        private void Drive_ValuesResetted(object sender, EventArgs e)
        {
            onPropertyChanged("");
        }
    }
}
