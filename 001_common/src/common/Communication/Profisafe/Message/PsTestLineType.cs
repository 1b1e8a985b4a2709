/*
 * None is last, with value 3; an unset field reads as SlaveReceive.
 */
namespace common.Communication.Profisafe.Message
{
    public enum PsTestLineType : byte
    {
        SlaveReceive,
        SlaveSend,
        SlaveTimeout,
        None
    }
}
