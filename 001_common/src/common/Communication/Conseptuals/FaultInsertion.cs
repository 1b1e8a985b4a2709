/*
 * Byte-backed fault codes; Normal is zero, so an unset field reads as Normal.
 */
namespace common.Communication.Conseptuals
{
    public enum FaultInsertion : byte
    {
        Normal          = 0,
        LostPacket      = 1,
        Repetition      = 2,
        InterchangedPacketIsa = 3,
    }
}
