using System;
using common.Tests.Support;

namespace common.Tests.Gs01
{
    /// <summary>
    /// A GS01 as a library caller makes one (a bare GS01Base named after its port, from the program's IoC
    /// registrations), on a fresh pty pair whose other end is held by the device stand-in.
    /// </summary>
    public sealed class Gs01OnLine : IDisposable
    {
        private readonly PtyPair _pty;

        /// <param name="portSuffix">when given, the GS01's port is the pty's path with this suffix: a port that does
        /// not exist until the test links it to <see cref="HostPort"/></param>
        /// <param name="device">makes the device stand-in on the pty's device end (default: a plain Gs01Device)</param>
        public Gs01OnLine(string portSuffix = null, Func<string, Gs01Device.Gs01Device> device = null)
        {
            Registrations.EnsureRegistered();
            _pty = new PtyPair();
            // The device factory is given the pty's device end.
            Device = device?.Invoke(_pty.DevicePort) ?? new Gs01Device.Gs01Device(_pty.DevicePort);
            // A null suffix appends nothing, so the port is the pty's own host path.
            Port = _pty.HostPort + portSuffix;
            Gs01 = new BareGs01(Port);
            // The service port is pointed at the same port name the GS01 is named after.
            Gs01.ServicePort.ComPort = Port;
        }

        public GS01Base Gs01 { get; }
        public Gs01Device.Gs01Device Device { get; }
        public string HostPort => _pty.HostPort;
        public string Port { get; }

        public void Dispose()
        {
            // The line is cut first: under Mono, a read pending on a serial port that is closed keeps waiting and
            // would then read from whichever port the process opens next on the same file descriptor; the hang-up
            // ends that read before the port is closed.
            _pty.Dispose();
            Gs01.Disconnect();
            Device.Dispose();
        }
    }

    /// <summary>The library's GS01Base as any caller derives it; the program's own subclass lives in common.wpf.</summary>
    public sealed class BareGs01 : GS01Base
    {
        public BareGs01(string name) : base(name)
        {
        }
    }
}
