namespace common.Communication.ISA100.Generic
{
    /// <summary>
    /// Constant parameters from either specific applications or the Isa100_R1.1 spec
    /// </summary>
    public static class IsaConst
    {
        /// <summary>
        /// Maximum application payload size
        /// </summary>
        public const int IsaMaxPayloadSize = 74;

        /// <summary>
        /// Diagnosis object status size in bytes. An element u16 in the Iso100.11a std.
        /// </summary>
        public const ushort SizeOfDiagStatus = 4;

        public const ushort SizeOfProcessValue = 5;
        
        public const ushort SizeOfDownlinkSafetyPacket = 7;

        /// <summary>
        /// Integer and float uplink packets differ by one byte, 11 versus 12, so pick the constant
        /// that matches the value format.
        /// </summary>
        public const ushort SizeOfUplinkSafetyPacketInteger = 11;

        public const ushort SizeOfUplinkSafetyPacketFloat = 12;
   }
}
