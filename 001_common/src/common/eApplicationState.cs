/*
 * Running is 3, so its bits include Bootloader's value 1.
 */
namespace common
{
    public enum eApplicationState
    {
        Unknown = 0,
        Bootloader = 1,
        Running = (1 << 1) | (1 << 0),
    }
}
