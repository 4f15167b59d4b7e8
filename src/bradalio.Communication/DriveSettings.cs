namespace bradalio.Communication
{
    /// <summary>
    /// How the drive runs: between two stages or continuously
    /// </summary>
    public enum OperatingType
    {
        /// <summary>
        /// Stored on the drive as 0 in register 0095. Every other value, or no answer, reads back
        /// as TwoStage.
        /// </summary>
        TwoStage,
        Continuous
    }

    /// <summary>
    /// What the drive controls
    /// </summary>
    public enum ControlType
    {
        Rotation,
        Torque
    }

    /// <summary>
    /// Where the nominal value comes from: the analog input or the CAN bus
    /// </summary>
    public enum ControlInput
    {
        AI0,
        CAN
    }

    /// <summary>
    /// What releases the controller: DIN 9 alone or DIN 9 together with CANopen
    /// </summary>
    public enum ControllerRelease
    {
        DIN9,
        /// <summary>
        /// Stored on the drive as 2. DIN9 is stored as 0.
        /// </summary>
        DIN9_CANOPEN
    }

    /// <summary>
    /// Kind of the limit switch; NONE while no drive is connected
    /// </summary>
    public enum LimitSwitch
    {
        NormallyOpen,
        NormallyClosed,
        NONE
    }

    /// <summary>
    /// CANopen bit rates, each value the CiA 305 bit timing index that the drive stores
    /// </summary>
    public enum CAN_BaudRate
    {
        /// <summary>
        /// These numbers are written to the drive unchanged. Index 5 has no member.
        /// </summary>
        Baud_1000 = 0,
        Baud_800 = 1,
        Baud_500 = 2,
        Baud_250 = 3,
        Baud_125 = 4,
        Baud_50 = 6,
        Baud_20 = 7,
        Baud_10 = 8
    }
}
