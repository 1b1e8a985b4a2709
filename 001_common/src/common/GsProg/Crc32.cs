namespace common.GsProg
{
    /// <summary>
    /// The CRC-32 (IEEE 802.3, as zlib) that protects a .gsbin firmware image.
    /// </summary>
    public static class Crc32
    {
        /// <summary>
        /// Checksums the whole array in one pass. There is no offset or length, so callers pass
        /// exactly the bytes to be covered.
        /// </summary>
        public static uint Calculate(byte[] data)
        {
            return Force.Crc32.Crc32Algorithm.Compute(data);
        }
    }
}
