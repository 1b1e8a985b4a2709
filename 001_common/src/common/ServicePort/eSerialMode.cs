namespace common.ServicePort
{
    public enum eSerialMode
    {
        /// <summary>
        /// Anything is 0, the default mode.
        /// </summary>
        Anything,
        BinaryServicePort,    //!< Standard data in COBS serviceport data exchange mode (BSP)
        TextOnly,           //!< Text-only receive-mode for RM app's.
        BootLoader,
        WaitForReset
    }
}
