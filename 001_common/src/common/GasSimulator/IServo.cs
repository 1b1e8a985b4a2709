/*
 * Disposable servo on a settable COM port. SetPosition returns a double and optionally takes a
 * TimeSpan.
 */
using System;

namespace common.GasSimulator
{
    public interface IServo : IDisposable
    {
        void Init();
        void CheckStatus();
        string ComPort { get; set; }

        double SetPosition(double requestedPosition, TimeSpan? timeToUse = null);
        double GetPosition();
        void Disconnect();
        void Connect();
    }   
}
