/*
 * Request contracts for read, write and execute calls on an object; each carries an aslServiceType
 * Operation, an ObjectId, lease data from ILease and the GSAP message members.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    using System.Collections.Generic;
    using common.Communication.ISA100.Generic;

    public interface IGClientServerRequest : IGsapMessage, ILease
    {
        aslServiceType Operation { get; }

        ushort ObjectId { get; set; }
    }

    public interface IGClientServerReadRequest : IGClientServerRequest
    {
        ushort AttributeId { get; set; }

        /// <summary>
        /// Nullable, so an absent index is told apart from index zero.
        /// </summary>
        ushort? Index1 { get; set; }

        ushort? Index2 { get; set; }
    }

    public interface IGClientServerWriteRequest : IGClientServerRequest
    {
        ushort AttributeId { get; set; }

        ushort? Index1 { get; set; }

        /// <summary>
        /// No setter, so callers fill the returned list instead of replacing it.
        /// </summary>
        List<byte> RequestData { get; }
    }

    public interface IGClientServerExecuteRequest : IGClientServerRequest
    {
        ushort MethodId { get; set; }

        List<byte> RequestData { get; }
    }
}
