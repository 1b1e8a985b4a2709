/*
 * Drives a two-servo gas and ultrasound simulator over one shared serial port. The optical servo
 * turns to one of four angles for each eGas value, and the ultrasonic servo turns to one of two
 * angles for each eSound value. InitAll opens the port, initialises both servos and parks them at
 * Air and Open. After that, each Simulate call moves a servo, blocks until it arrives, records the
 * new state and raises PropertyChanged. Both HerkulexServo objects hold the same SerialPort, so
 * opening, closing or renaming it through either servo or through this class affects both.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using common.Properties;
using common.Utilities;

namespace common.GasSimulator.Herkulex
{
    public class HerkulexGasSimulator : IGasSimulator, IDisposable, INotifyPropertyChanged
    {
        public HerkulexServo OpticalServo { get; }

        public HerkulexServo UltrasonicServo { get; }

        /// <summary>
        /// Shared by both servos; this class creates it and closes and disposes it in Dispose.
        /// </summary>
        private readonly SerialPort _port;

        private const float _lel = 440;
        readonly Logger _logger = new Logger("GasSim");

        /// <summary>
        /// Builds the port and both servos but does not open the port; InitAll or Connect does
        /// that.
        /// </summary>
        public HerkulexGasSimulator(string servoComPort)
        {
            _port = HerkulexServo.CreateSerialPort(servoComPort);
            OpticalServo = new HerkulexServo(_port, HerkulexServo.OpticalServoId);
            UltrasonicServo = new HerkulexServo(_port, HerkulexServo.UltraSonicServoId);
        }

        /// <summary>
        /// Opening is retried once after 5 seconds, and a second failure propagates. Each servo's
        /// Init checks status, rebooting the servo if that check fails, and turns torque on.
        /// </summary>
        public void InitAll()
        {
            _logger.LogDebug("InitAll");
            if (!_port.IsOpen)
            {
                try
                {
                    _port.Open();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning($"Failed to open {ComPort}: {ex.Message}. Retrying after a 5 second wait");
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                    _port.Open();
                }
            }

            OpticalServo.Init();
            UltrasonicServo.Init();

            // Parking both servos here makes CurrentGas and CurrentSound match the hardware from
            // the start.
            Simulate(eGas.Air);
            Simulate(eSound.Open);
        }

        #region Simulate
        /// <summary>
        /// Each case is an angle in degrees that SetPosition converts to servo units, e.g. Gas: 20
        /// / 0.325 gives 61. SetPosition blocks until the servo arrives or throws TimeoutException.
        /// In that case CurrentGas keeps its old value and no notification is raised.
        /// </summary>
        public void Simulate(eGas gas)
        {
            _logger.LogInfo("Simulating {0}", gas);
            switch (gas)
            {
                case eGas.Gas:
                    OpticalServo.SetPosition(20);

                    break;
                case eGas.Block:
                    OpticalServo.SetPosition(70);
                    break;
                case eGas.Dirty:
                    OpticalServo.SetPosition(120);
                    break;
                case eGas.Air:
                    OpticalServo.SetPosition(170);
                    break;
                default:
                    throw new NotSupportedException("Cannot simulate gas type " + gas);
            }

            CurrentGas = gas;
            OnPropertyChanged(nameof(CurrentGas));
        }

        public eGas CurrentGas { get; private set; }

        public void Simulate(eSound sound)
        {

            _logger.LogDebug("Ultrasound: Changing to {0}...", sound);
            switch (sound)
            {
                case eSound.Open:
                    // The 500 ms is the requested move time; SetPosition also sleeps that long
                    // before polling the position.
                    UltrasonicServo.SetPosition(70, TimeSpan.FromMilliseconds(500));
                    break;
                case eSound.Blocked:
                    UltrasonicServo.SetPosition(20, TimeSpan.FromMilliseconds(500));
                    break;
                default:
                    throw new NotSupportedException("Cannot simulate sound type " + sound);
            }
            CurrentSound = sound;
            OnPropertyChanged(nameof(CurrentSound));
            _logger.LogInfo("Ultrasound: Now simulating {0}", sound);
        }

        public eSound CurrentSound { get; private set; }

        public string ComPort => _port.PortName;

        /// <summary>
        /// Cycling the shared port also affects the ultrasonic servo. Init after the reboot
        /// re-checks status and re-enables torque.
        /// </summary>
        public void ResetOptical()
        {
            Disconnect();
            Connect();
            OpticalServo.Reboot();
            OpticalServo.Init();
        }

        public void ResetUltraSonic()
        {
            Disconnect();
            Connect();
            UltrasonicServo.Reboot();
            UltrasonicServo.Init();
        }
        #endregion

        #region Interface IGasSimulator
        public void Connect()
        {
            _logger.LogDebug($"Opening {_port.PortName}");
            if (!_port.IsOpen)
                _port.Open();
        }

        public void Disconnect()
        {
            if (_port.IsOpen)
                _port.Close();
        }

        public bool IsConnected => _port.IsOpen;

        public float LEL => _lel;

        public float ExpectedLelMethane => Properties.CommonSettings.Default.ExpectedLelMethane;

        public float ExpectedLelPropane => Properties.CommonSettings.Default.ExpectedLelPropane;

        /// <summary>
        /// Reports the methane setting.
        /// </summary>
        public float ExpectedGasLevel => ExpectedLelMethane;
        #endregion

        /// <summary>
        /// Each servo's Dispose closes the shared port, so the close here is a repeat on an already
        /// closed port before the final Dispose.
        /// </summary>
        public void Dispose()
        {
            _logger.LogDebug($"Disposing GasSimulator on {_port.PortName}");
            OpticalServo.Dispose();
            UltrasonicServo.Dispose();
            if (_port != null)
            {
                _logger.LogDebug($"Disposing serial port {_port.PortName}");
                _port.Close();
                _port.Dispose();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Simulate passes the name explicitly; otherwise CallerMemberName would supply "Simulate"
        /// instead of the property name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
