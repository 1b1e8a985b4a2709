/*
 * Holds three 16-bit timeout values that are parsed from, and written back to, a six-byte block.
 * The constructor reads them in declaration order from the start of the data. AsBytes writes them
 * back in that same order, and the explicit IByteConvertable method returns that sequence as an
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.communication
{
    public class comm_timeout_t : IByteConvertable
    {
        public uint16_t MaxWaitCommTime0 { get; set; }
        public uint16_t MaxWaitCommTime { get; set; }
        public uint16_t MaxRadioOffTime { get; set; }

        public comm_timeout_t(IEnumerable<byte> data = null)
        {
            var parseIx = 0;
            // With no data, six 0xFF bytes are parsed instead, so every field reads as 0xFFFF. A
            // byte array is used as is; any other sequence is copied once.
            var bytes = (data as byte[]) ?? data?.ToArray() ?? Enumerable.Repeat((byte)0xff, 2 * 3).ToArray();
            MaxWaitCommTime0 = bytes.AsUint16(ref parseIx, false);
            MaxWaitCommTime = bytes.AsUint16(ref parseIx, false);
            MaxRadioOffTime = bytes.AsUint16(ref parseIx, false);
        }

        public IEnumerable<byte> AsBytes
        {
            get
            {
                var bytes = new List<byte>(2 * 3);
                bytes.AddRange(MaxWaitCommTime0.Value.AsBytes());
                bytes.AddRange(MaxWaitCommTime.Value.AsBytes());
                bytes.AddRange(MaxRadioOffTime.Value.AsBytes());
                return bytes;
            }
        }

        byte[] IByteConvertable.AsBytes() => AsBytes.ToArray();
    }
}
