/*
 * Levels rise from None (0) through Error to Debug (4).
 */
namespace common.Utilities
{
    public enum eLogLevel : byte
    {
        None = 0,
        Error = 1,
        Warn = 2,
        Log = 3,
        Debug = 4,
    }
}
