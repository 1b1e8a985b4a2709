/*
 * Checks Crc16Ccitt with a zero initial value against the standard check string "123456789", whose
 * CRC-16/XMODEM value is 0x31C3.
 */
using System.Text;
using common.Utilities;
using Xunit;

namespace common.Tests.Utilities
{
    public class Crc16CcittTests
    {
        [Theory]
        [InlineData(InitialCrcValue.Zeros, 0x31C3)]      // CRC-16/XMODEM
        public void CheckStringGivesTheCatalogueValue(InitialCrcValue initial, int expected)
        {
            var crc = new Crc16Ccitt(initial).ComputeChecksum(Encoding.ASCII.GetBytes("123456789"));
            Assert.Equal((ushort)expected, crc);
        }
    }
}
