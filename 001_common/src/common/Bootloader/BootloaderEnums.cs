namespace common.Bootloader
{
    /// <summary>
    /// Status of the bootloader
    /// </summary>
    public enum eBootLoaderState
    {
        Unknown,
        Reset,    //! The bootloader is not ready to accept firmware data.  
        Ready,    //! The bootloader is ready to accept firmware data.  
        Flashing, //! The bootloader is flashing the firmware.  
        ApplicationStarted, //! The main application is started.  
    }

    public enum eBootloaderRev
    {
        Rev2,
        Rev3
    }

    /// <summary>
    /// Download mode - EE1, EE3 or flash
    /// </summary>
    public enum eDownloadMode
    {
        /// <summary>
        /// Values are explicit and out of declaration order, so casts to and from integers depend
        /// on them; renumbering changes every converted value.
        /// </summary>
        EE1 = 102,
        EE3 = 103,
        Flash = 70
    }
}
