/*
 * Response contracts; every response has a Status byte and GsResponseData holding RequestType and
 * an eServiceFeedbackcode. Read and execute responses add raw bytes, the decoded ReadResponse and
 * two boolean flags.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    using System.Collections.Generic;
    using common.Communication.ISA100.Generic;

    public interface IGClientServerResponse : IGsapMessage
    {
        byte Status { get; set; }

        IGsResponseData GsResponseData { get; }
    }

    public interface IGClientServerReadOrExecuteResponse : IGClientServerResponse
    {
        List<byte> RawData { get; }

        bool DeviceNotAccessibleCacheBypassed { get; }

        bool LeaseIsNotValid { get; }

        IGsResponseDataExecuteOrRead ReadResponse { get; }
    }

    public interface IGsResponseData
    {
        byte RequestType { get; set; }

        eServiceFeedbackcode ServiceFeedbackCode { get; set; }
    }

    /// <summary>
    /// Adds the returned data bytes to the request type and feedback code.
    /// </summary>
    public interface IGsResponseDataExecuteOrRead : IGsResponseData
    {
        List<byte> Data { get; }
    }
}
