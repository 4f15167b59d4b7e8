using System;

namespace bradalio.Communication
{
    /// <summary>
    /// The drive as the view models use it
    /// </summary>
    public interface IDriveCommunication : IDisposable
    {
        /// <summary>
        /// Raised when all values were reset to their defaults
        /// </summary>
        event EventHandler ValuesResetted;

        string Port { get; }

        int GetSerialnumber();

        int GetSerialnumbereepos();

        int GetOperationTime();

        /// <summary>
        /// Setting flips the drive's limit switch logic. Reading reports NormallyOpen or
        /// NormallyClosed.
        /// </summary>
        LimitSwitch LimitSwitch { get; set; }

        bool IsControllerReleased();

        bool DetectOffset();

        bool Save();

        bool CanOpenActive { get; set; }

        ControllerRelease ControllerRelease { get; set; }

        ControlInput ControlInput { get; set; }

        ControlType ControlType { get; set; }

        OperatingType OperatingType { get; set; }

        uint BaseNodeNumber { get; set; }

        /// <summary>
        /// Written to the drive as the enum's number, so each member's value must match the drive's
        /// index.
        /// </summary>
        CAN_BaudRate BaudRate { get; set; }
    }
}
