namespace bradalio.Communication
{
    /// <summary>
    /// State of the serial connection to the drive
    /// </summary>
    public enum State
    {
        /// <summary>
        /// The port is not open
        /// </summary>
        NotConnected,

        /// <summary>
        /// The port is being opened and the drive asked
        /// </summary>
        Connecting,

        /// <summary>
        /// A command is being exchanged with the drive
        /// </summary>
        Running,

        /// <summary>
        /// The drive is connected and no command is running
        /// </summary>
        Stopped,

        /// <summary>
        /// The port could not be opened or the drive did not answer
        /// </summary>
        Error
    }
}
