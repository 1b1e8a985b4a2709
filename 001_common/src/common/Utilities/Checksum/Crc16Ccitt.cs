/*
 * Computes a 16-bit CRC over a byte array, processing the most significant bit first with a
 * 256-entry lookup table. The constructor builds the table once, and each checksum call then
 * starts from the configured initial value.
 */
using System.Linq;

namespace common.Utilities {
    public class Crc16Ccitt {
        private const ushort Poly = 4129;
        
        private readonly ushort[] _table = new ushort[256];
        private readonly ushort _initialValue;

        public Crc16Ccitt(InitialCrcValue initialValue) {
            _initialValue = (ushort)initialValue;

            ushort temp, a;
            // Each entry is the CRC of one byte fed in at the top of the register. For i=1, the
            // set bit reaches bit 15 only after seven shifts, so the eighth step XORs in Poly and
            // table[1] equals Poly, while table[0] stays 0.
            for (var i = 0; i < _table.Length; ++i) {
                temp = 0;
                a = (ushort)(i << 8);
                for (var j = 0; j < 8; ++j) {
                    if (((temp ^ a) & 0x8000) != 0) {
                        temp = (ushort)((temp << 1) ^ Poly);
                    } else {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                _table[i] = temp;
            }
        }

        public ushort ComputeChecksum(byte[] bytes) {
            if (bytes == null) {
                bytes = new byte[0];
            }
            // For each byte, the high byte of the running CRC is XORed with the input byte to
            // choose a table entry. The cast then drops the bits shifted above 16. A null or empty
            // input returns the initial value.
            return bytes.Aggregate(_initialValue, (current, t) => (ushort)((current << 8) ^ (_table[((current >> 8) ^ (0xff & t))])));
        }

        public byte[] ComputeChecksumBytes(byte[] bytes) {
            if (bytes == null) {
                bytes = new byte[0];
            }
            // The bytes come out in the platform's byte order, which puts the low byte first on
            // little-endian machines.
            return System.BitConverter.GetBytes(ComputeChecksum(bytes));
        }
    }
}
