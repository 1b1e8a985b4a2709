// Stand-in for Crc32C.NET's Crc32CAlgorithm (the package is not served): the CRC-32C (Castagnoli) is computed by
// Crc32.NET's Force.Crc32.Crc32CAlgorithm.
namespace Crc32C
{
    public static class Crc32CAlgorithm
    {
        public static uint Compute(byte[] input, int offset, int length)
        {
            return Force.Crc32.Crc32CAlgorithm.Compute(input, offset, length);
        }
    }
}
