/*
 * Base of every GSAP message: header fields, a read-only DataSize, and AsBytes producing its byte
 * form.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    using System.Collections.Generic;

    public interface IGsapMessage
    {
        byte Version { get; set; }

        eGsap.ServiceType ServiceType { get; }

        uint SessionId { get; set; }

        uint TransactionId { get; set; }

        uint DataSize { get; }

        List<byte> AsBytes();
    }
}
