/*
 * Contract for a gas simulator on a COM port. It connects, initialises, selects an eGas or eSound
 * condition and resets the optical or ultrasonic side. It reports LEL alongside expected methane,
 * propane and gas-level values.
 */
using System.ComponentModel;

namespace common.GasSimulator
{
    public interface IGasSimulator : System.IDisposable, INotifyPropertyChanged
    {
        void Connect();
        void Disconnect();
        bool IsConnected { get; }
        void InitAll();

        void Simulate(eGas gas);
        eGas CurrentGas { get; }
        void Simulate(eSound sound);
        eSound CurrentSound { get; }
        string ComPort { get; }
        void ResetOptical();
        void ResetUltraSonic();
        float LEL { get; }
        float ExpectedLelMethane { get; }
        float ExpectedLelPropane { get; }
        float ExpectedGasLevel { get; }
    }
}
