using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat.PV;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Message;
using common.Properties;
using common.Utilities;

namespace common.Communication.Profisafe.PS_Drivers.Implementations
{
    /// <summary>
    /// Lets a caller start and stop a simulated device directly.
    /// </summary>
    public interface IDeviceDriverTest
    {
        void Stop();
        void StartDevice();
        void Dispose();
    }

    /// <summary>
    /// A simulated PROFIsafe device at the far end of a <see cref="BlackChannel"/>: it answers every host message with
    /// the host's toggle bit and R_cons_nr, a process value of good quality, and the CRC over its own F-Par and its own
    /// consecutive number (reset on R_cons_nr, stepped on each new toggle). A host message whose CRC does not match is
    /// answered with CE_CRC and FV_activated.
    /// </summary>
    public sealed class SimuDevice : ProfisafeDriverBase, IDeviceDriver, IDeviceDriverTest
    {
        /// <summary>
        /// Status byte placed first in every simulated payload.
        /// </summary>
        private const byte GoodStatus = 0x80;
        /// <summary>
        /// Null until the first host message, so the first toggle never steps the counter.
        /// </summary>
        private bool? _lastToggle;
        /// <summary>
        /// Started at construction, so the simulated value counts from creation, not from
        /// StartDevice.
        /// </summary>
        private readonly Stopwatch _sinceStart = Stopwatch.StartNew();

        public SimuDevice([NotNull] FPar fpar, [NotNull] BlackChannel channel) : base(fpar, channel)
        {
        }

        /// <summary>
        /// The simulated gas value (%LEL) steps up by one every this many seconds; 0 keeps it at 0 %LEL.
        /// </summary>
        public double SimulatePvChangeTimeoutSeconds { get; set; }

        public void StartDevice()
        {
            Start();
        }

        protected override async Task StateMachineAsync(CancellationToken token)
        {
            // Set before the first receive, so a device still waiting for the host already reports
            // Running.
            State = eDriverState.Running;
            // The device never speaks first: it waits for one host message, then each answer goes
            // out and its reply becomes the next request. A cancel or timeout after the token is
            // cancelled ends quietly; anything else is logged and rethrown.
            try
            {
                var request = await ((BlackChannel)Channel).ReceiveAsync<IProfisafeMessageHost>(token).ConfigureAwait(false);
                while (!token.IsCancellationRequested)
                {
                    request = (IProfisafeMessageHost)await Channel.SendAndWaitForResponseAsync(Answer(request), token).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (token.IsCancellationRequested && (e is OperationCanceledException || e is TimeoutException))
            {
            }
            catch (Exception e)
            {
                // Kept before the rethrow so the failure can still be read after the task has
                // faulted.
                StateMachineException = e;
                Logger.Log(eLogLevel.Error, "Fatal error in device statemachine: {0}", e);
                throw;
            }
            finally
            {
                // Runs on every exit, so State ends as Stopped after both cancellation and
                // failure.
                State = eDriverState.Stopped;
            }
        }

        private IProfisafeMessageDevice Answer(IProfisafeMessageHost request)
        {
            var cb = request.ControlByte;
            // R_cons_nr takes priority: the counter resets and is not also stepped for a toggle
            // change in the same message.
            if (cb.R_cons_nr)
            {
                Mnr.Reset();
            }
            else if (_lastToggle.HasValue && _lastToggle != cb.Toggle_H)
            {
                Mnr.Next();
            }
            // Stored on every message, resets included, so the next change is judged against this
            // one.
            _lastToggle = cb.Toggle_H;

            var counter = Mnr.Counter;
            // The expected CRC covers the device's own F-Par CRC, the counter as just updated, the
            // payload and the control byte, so a host with another F-Par or counter fails here.
            var crcOk = request.Crc == (uint)ProfIsafeCrc.psd_OutputDataCRC(Fpar.FParCrc, counter, request.Payload, cb.B);
            // A bad CRC sets CE_CRC and also forces FV_activated, even when the host did not ask
            // for it.
            var status = new StatusByte(0)
            {
                Toggle_d = cb.Toggle_H,
                cons_nr_R = cb.R_cons_nr,
                CE_CRC = !crcOk,
                FV_activated = cb.activate_FV || !crcOk
            };
            Logger.LogDebug($"Device <-- MNR: 0x{counter:X6}, CB: 0x{cb.B:X}({cb}), CRC ok: {crcOk} --> SB: 0x{status.B:X}({status})");
            return new ProfiSafeDeviceMessage(Fpar, status, new MonitoringNumber(counter), Payload());
        }

        private byte[] Payload()
        {
            // Example: with 2 s per step, 7 s elapsed gives 3; the value wraps back to 0 after
            // Pv.MaxLel.
            var value = SimulatePvChangeTimeoutSeconds > 0
                ? (int)(_sinceStart.Elapsed.TotalSeconds / SimulatePvChangeTimeoutSeconds) % (Pv.MaxLel + 1)
                : 0;
            var payload = new List<byte> { GoodStatus };
            // Integer format: status byte, a zero byte, then the value as a 16-bit short in
            // machine byte order. Otherwise the value is sent as a float.
            if (Fpar.IPar0.IsIntegerFlag())
            {
                payload.Add(0);
                payload.AddRange(BitConverter.GetBytes((short)value));
            }
            else
            {
                payload.AddRange(((float)value).AsBytes(true));
            }
            return payload.ToArray();
        }
    }
}
