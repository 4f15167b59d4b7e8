/*
 * Backs the CAN settings page. The constructor records licence module 6 in the inherited
 * necessaryLicense field, and the drive field also comes from eeDriveBaseViewModel. The setters
 * keep the drive's control settings consistent with CanOpenActive by changing control input,
 * controller release and operating type together. Each compound setter raises an empty-name
 * notification so that derived properties such as CanNotActive and the two CAN flags re-read.
 */
namespace bradalio.eeDriveApplication
{
    class Modul6ViewModel : eeDriveBaseViewModel
    {

        public Modul6ViewModel ()
        {
            necessaryLicense = bradalio.LicenseType.LicenseModule6;
        }

        #region License
        public string LicenseMessage
        {
            get { return bradalio.Language.Properties.Resources.License6RequiredString; }
        }
        #endregion

        #region Properties

        public bool CanOpenActive
        {
            get => drive != null ? drive.CanOpenActive : false;
            set
            {
                if (drive != null)
                {
                    if (value)
                    {
                        drive.CanOpenActive = true;
                    }
                    else
                    {
                        drive.CanOpenActive = false;
                        drive.ControllerRelease = bradalio.Communication.ControllerRelease.DIN9;
                        if (drive.ControlInput == Communication.ControlInput.CAN)
                        {
                            drive.ControlInput = bradalio.Communication.ControlInput.AI0;
                        }
                    }
                    onPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// This property has no setter of its own; its binding depends on the empty-name
        /// notification raised after CanOpenActive changes.
        /// </summary>
        public bool CanNotActive
        {
            get => !CanOpenActive;
        }

        public bradalio.Communication.ControllerRelease ControllerRelease
        {
            get => drive != null ? drive.ControllerRelease : bradalio.Communication.ControllerRelease.DIN9;
            set { if (drive != null) drive.ControllerRelease = value; }
        }

        /// <summary>
        /// True when the drive takes rotation setpoints over CAN. Setting it true selects Rotation
        /// and CAN. Setting it false leaves ControlType as it is but moves the input to AI0 and the
        /// operating type to TwoStage, e.g. CAN/Rotation becomes AI0/Rotation/TwoStage.
        /// </summary>
        public bool IsCanRotation
        {
            get => drive != null && (drive.ControlInput == bradalio.Communication.ControlInput.CAN && drive.ControlType == bradalio.Communication.ControlType.Rotation);
            set
            {
                if (drive != null)
                {
                    if (value)
                    {
                        drive.ControlType = bradalio.Communication.ControlType.Rotation;
                        drive.ControlInput = bradalio.Communication.ControlInput.CAN;
                    }
                    else
                    {
                        drive.ControlInput = bradalio.Communication.ControlInput.AI0;
                        drive.OperatingType = bradalio.Communication.OperatingType.TwoStage;
                    }
                    onPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Works like IsCanRotation for torque. Both flags write ControlInput and ControlType, so
        /// selecting one turns the other false once the empty-name notification is raised.
        /// </summary>
        public bool IsCanTorque
        {
            get => drive != null && (drive.ControlInput == bradalio.Communication.ControlInput.CAN && drive.ControlType == bradalio.Communication.ControlType.Torque);
            set
            {
                if (drive != null)
                {
                    if (value)
                    {
                        drive.ControlType = bradalio.Communication.ControlType.Torque;
                        drive.ControlInput = bradalio.Communication.ControlInput.CAN;
                    }
                    else
                    {
                        drive.ControlInput = bradalio.Communication.ControlInput.AI0;
                        drive.OperatingType = bradalio.Communication.OperatingType.TwoStage;
                    }
                    onPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Without a drive, reads give 999 for the node number and 125 baud for the rate, and
        /// writes are ignored.
        /// </summary>
        public uint BaseNodeNumber
        {
            get => this.drive != null ? this.drive.BaseNodeNumber : 999;
            set { if (this.drive != null) this.drive.BaseNodeNumber = value; }
        }

        public bradalio.Communication.CAN_BaudRate Baudrate
        {
            get => this.drive != null ? this.drive.BaudRate : Communication.CAN_BaudRate.Baud_125;
            set { if (this.drive != null) this.drive.BaudRate = value; }
        }
        #endregion
    }
}
