using System;
using System.Collections.Generic;
using System.Linq;

namespace common.Communication.ISA100.Generic
{
    /// <summary>
    /// Base of the messages and message parts of the ISA100.11a application sub-layer (ASL).
    /// </summary>
    [Serializable]
    public abstract class IsaHeader
    {
    }

    /// <summary>
    /// The first octet of an ISA100.11a ASL APDU: request or response in bit 7, the addressing mode of the object ids
    /// that follow it in bits 6..5 and the service type in bits 4..0.
    /// </summary>
    [Serializable]
    public class IsaHeaderobjAddress : IsaHeader
    {
        /// <summary>
        /// Direction and ServiceType stay at their enum defaults.
        /// </summary>
        public IsaHeaderobjAddress()
        {
            AddressingMode = ObjIdAddressingMode._8_bit_mode;
        }

        /// <summary>
        /// Decodes the header from the first octet of an APDU; without one it is a request header with 8-bit object ids.
        /// </summary>
        public IsaHeaderobjAddress(IEnumerable<byte> apdu) : this()
        {
            // Null or empty input keeps the defaults instead of throwing.
            if (apdu == null || !apdu.Any())
            {
                return;
            }
            var octet = apdu.First();
            Direction = (MessageDirection)(octet >> 7);
            AddressingMode = (ObjIdAddressingMode)((octet >> 5) & 0x03);
            ServiceType = (aslServiceType)(octet & 0x1F);
        }

        public MessageDirection Direction { get; set; }
        public ObjIdAddressingMode AddressingMode { get; set; }
        public aslServiceType ServiceType { get; set; }

        public byte AsByte()
        {
            // AddressingMode must stay within 0..3 and ServiceType within 0..31. Otherwise they
            // spill into the neighbouring bits.
            return (byte)((byte)Direction << 7 | (byte)AddressingMode << 5 | (byte)ServiceType);
        }

        public override string ToString()
        {
            return $"{ServiceType} {Direction}";
        }
    }
}
