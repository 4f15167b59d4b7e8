namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// The languages of the program
    /// </summary>
    public enum Languages
    {
        /// <summary>
        /// German is 0 and English 1; reordering changes these values.
        /// </summary>
        German,
        English
    }
}
