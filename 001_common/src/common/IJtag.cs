/*
 * Contract for resetting and flashing a device through JTAG, including raw flash writes.
 */
namespace common
{
    public interface IJtag
    {
        void Reset();
        void Flash(string testfile, bool eraseApplication = false);
        bool CanFlashJtag { get; }
        void WriteFlash(ushort offset, string bytesHexEncoded);
    }
}
