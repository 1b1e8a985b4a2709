/*
 * Sound conditions passed to IGasSimulator.Simulate. Undefined is 0, the default.
 */
namespace common.GasSimulator
{
    public enum eSound
    {
        Undefined,
        Open,
        Blocked,

    }
}
