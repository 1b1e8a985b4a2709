/*
 * Common head of a client/server response, read from a byte list at a running index: a
 * request-type byte, a 16-bit object id, then a feedback-code byte.
 */
using System.Collections.Generic;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    public class GsResponseDataBase : IGsResponseData
    {
        protected GsResponseDataBase(List<byte> bytes, ref int i)
        {
            RequestType = bytes[i++];
            ObjectId = bytes.AsUint16(ref i);
            ServiceFeedbackCode = (eServiceFeedbackcode)bytes[i++];
        }

        protected GsResponseDataBase()
        {}

        /// <summary>
        /// The byte, 16-bit id and byte read by the parsing constructor total 4.
        /// </summary>
        protected const int SizeOfHead = 4;

        public byte RequestType { get; set; }
        public ushort ObjectId { get; set; }
        public eServiceFeedbackcode ServiceFeedbackCode { get; set; }
        public uint TxSeconds { get; set; }
    }
}
