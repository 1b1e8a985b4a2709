/*
 * Conditions passed to IGasSimulator.Simulate. Undefined is 0, the default value.
 */
namespace common.GasSimulator
{
    public enum eGas
    {
        Undefined,
        Gas,
        Block,
        Dirty,
        Air,
    }
}
