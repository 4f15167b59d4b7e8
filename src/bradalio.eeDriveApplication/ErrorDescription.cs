namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// An error of the drive as the error list shows it
    /// </summary>
    public class ErrorDescription
    {
        /// <summary>
        /// Code and description are set only here and cannot change afterwards.
        /// </summary>
        public ErrorDescription(int code, string description)
        {
            Code = code;
            Description = description;
        }

        public int Code { get; }

        public string Description { get; }
    }
}
