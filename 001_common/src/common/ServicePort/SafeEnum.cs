/*
 * The low byte holds the value and the high byte holds its complement. For example, SAFE_ENUM_2 =
 * 0xFD02 because ~0x02 = 0xFD.
 */
namespace common.ServicePort
{
    public enum SafeEnum : ushort
    {
        SAFE_ENUM_0 = 0xff00,//11111111 00000000 inverse 8 bits 0
        SAFE_ENUM_1 = 0xfe01, //11111110 00000001
        SAFE_ENUM_2 = 0xfd02, //11111101 00000010
        SAFE_ENUM_3 = 0xfc03, //11111100 00000011
        SAFE_ENUM_4 = 0xfb04 //11111011 00000100
    }
}
