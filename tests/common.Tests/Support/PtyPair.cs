using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace common.Tests.Support
{
    /// <summary>
    /// A pair of connected pseudo-terminals made by socat: the code under test opens <see cref="HostPort"/>, a device
    /// stand-in opens <see cref="DevicePort"/>. Each pair is fresh, so no bytes are left over from another test.
    /// Dispose the pair before closing the ports on it: under Mono, a read pending on a serial port that is closed keeps
    /// waiting and would then read from whichever port the process opens next on the same file descriptor; the hang-up
    /// ends that read.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly string _folder;
        private readonly Process _socat;

        public PtyPair()
        {
            // Each pair gets its own folder under the temp path, so links from pairs made at the
            // same time cannot collide.
            _folder = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            HostPort = Path.Combine(_folder, "host");
            DevicePort = Path.Combine(_folder, "device");
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={HostPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            // Waits up to 100 × 50 ms = 5 s for socat to create both links.
            for (var i = 0; i < 100 && !(File.Exists(HostPort) && File.Exists(DevicePort)); i++)
            {
                Thread.Sleep(50);
            }
            if (!File.Exists(HostPort) || !File.Exists(DevicePort))
            {
                // A constructor that throws hands back no object to dispose, so socat is killed
                // and the folder removed here.
                Dispose();
                throw new InvalidOperationException("socat did not make the pty pair");
            }
        }

        public string HostPort { get; }
        public string DevicePort { get; }

        public void Dispose()
        {
            try
            {
                if (!_socat.HasExited)
                {
                    // If socat exits between the check and Kill, Kill throws
                    // InvalidOperationException, which is ignored below.
                    _socat.Kill();
                    _socat.WaitForExit(2000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                // Deleting the folder also removes the two links; an IOException here is ignored.
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
