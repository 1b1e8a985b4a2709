/*
 * Starting values for a CRC register, where Zeros is 0.
 */
namespace common.Utilities
{
    public enum InitialCrcValue
    {
        Zeros,
        NonZero1 = 0xffff,
        NonZero2 = 0x1d0f
    }
}
