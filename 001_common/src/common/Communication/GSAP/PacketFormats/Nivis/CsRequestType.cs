namespace common.Communication.GSAP.PacketFormats.Nivis
{
   
    /// <summary>
    /// Only 131, 132 and 133 are defined; casting any other byte yields a value with no member.
    /// </summary>
    public enum CsRequestType : byte
    {
        /// <summary>
        /// Read operation for condensed services.
        /// See Table 98.
        /// </summary>
        Read = 131,

        /// <summary>
        /// See Table 98.
        /// </summary>
        Write = 132,

        /// <summary>
        /// Execute a method to a condensed service object.
        /// </summary>
        Execute = 133

        /*
       All other values Reserved
        */
    }
}
