/*
 * Converts between IGsapMessage objects and byte lists, with a separate header-only Create and a
 * HeaderSize value for reading headers.
 */
namespace common.Communication.GSAP.MessageFactories
{
    using System.Collections.Generic;
    using PacketFormats.Common;

    public interface IGsapMessageFactory
    {
        IGsapMessage Create(IGsapMessage genericMessage);

        IGsapMessage Create(List<byte> bytes);

        IGsapMessage CreateHeader(List<byte> bytes);

        List<byte> Serialize(IGsapMessage message);


        int HeaderSize { get; }
    }
}
