/*
 * Drives HostDriver, the PROFIsafe host, through a BlackChannel, against a SimuDevice or against
 * answers the test builds itself. The tests wait on the driver's state or its PROFIsafe OK flag
 * with a 20 second token from Timeout. They read the host's requests with ReceiveAsync and queue
 * device answers in channel.Uplink. AnswerUntilOkAsync and Reply act as a device in step with the
 * host, so a test can then spoil one answer and check that the host falls to fail-safe.
 * Registrations.EnsureRegistered is called before every test that builds a SimuDevice.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Message;
using common.Communication.Profisafe.PS_Drivers;
using common.Communication.Profisafe.PS_Drivers.Implementations;
using common.Tests.Support;
using Xunit;

namespace common.Tests.Profisafe
{
    public class HostDriverTests
    {
        /// <summary>
        /// Every FPar here gets this address, so host and device parameters differ only where a
        /// test sets them apart.
        /// </summary>
        private const ushort Destination = 0x2222;

        [Fact]
        public async Task HostReachesOkWithTheSimulatedDeviceOnTheBlackChannel()
        {
            Registrations.EnsureRegistered();
            var channel = new BlackChannel(isConnected: true);
            using (var device = new SimuDevice(new FPar(Destination), channel))
            using (var host = new HostDriver(new FPar(Destination), channel))
            {
                // Bounded by the 20 seconds of Timeout; afterwards the host must report OK and the
                // device must be Running.
                await host.WaitForProfiSafeOkAsync(true, Timeout());

                Assert.True(host.CommunicationState.PROFIsafeOK);
                Assert.True(host.ProfisafeOk());
                Assert.Equal(eDriverState.Running, device.State);
            }
        }

        [Fact]
        public async Task ADeviceStartedAgainWhileItRunsAnswersTheHost()
        {
            Registrations.EnsureRegistered();
            var channel = new BlackChannel(isConnected: true);
            using (var device = new SimuDevice(new FPar(Destination), channel))
            {
                // StartDevice on a device that already runs starts a second state machine on the
                // same channel; the host must still reach OK with it.
                device.StartDevice();
                // the former state machine ends at its next look into the channel
                await Task.Delay(500);
                using (var host = new HostDriver(new FPar(Destination), channel))
                {
                    await host.WaitForProfiSafeOkAsync(true, Timeout());

                    Assert.True(host.CommunicationState.PROFIsafeOK);
                }
            }
        }

        [Fact]
        public async Task StoppingAHostWhoseStateMachineFailedStopsTheChannelAndReportsTheFault()
        {
            var channel = new BlackChannel(isConnected: true);
            var host = new HostDriver(new FPar(Destination), channel);
            // the host's own message where the device's answer belongs ends its state machine with an exception
            channel.Uplink.Enqueue(await channel.ReceiveAsync<IProfisafeMessageHost>(Timeout()));
            // Waits for Stopped, then gives the failed state machine a moment to finish before
            // Stop is called.
            await host.WaitForStateAsync(Timeout(), s => s == eDriverState.Stopped);
            await Task.Delay(200);

            // Stop rethrows the state machine's failure in an AggregateException, yet it still
            // disconnects the channel and leaves the state Stopped.
            Assert.Throws<AggregateException>(() => host.Stop());
            Assert.False(channel.IsConnected);
            Assert.Equal(eDriverState.Stopped, host.State);
        }

        [Fact]
        public async Task ATokenCancelledAfterTheAwaitedUpdateCameIsIgnored()
        {
            var channel = new BlackChannel(isConnected: true);
            // No device is attached, so every message goes unanswered; a FwdTime of 200 lets those
            // unanswered messages produce updates quickly.
            using (var host = new HostDriver(new FPar(Destination) { FwdTime = 200 }, channel))
            {
                var cancel = new CancellationTokenSource();
                var updates = 0;
                Exception thrown = null;
                var former = SynchronizationContext.Current;
                // The wait starts while OwnContext is current, so its continuation is posted there
                // and runs 100 ms after the update that completes it; the former context is
                // restored right after the call.
                SynchronizationContext.SetSynchronizationContext(new OwnContext());

                // each unanswered message sets the fail-safe value; from the second on the state condition holds,
                // and the token is cancelled right after
                var waiting = host.WaitForUpdateAsync(cancel.Token, s => updates > 0, "after an update", pv =>
                {
                    try
                    {
                        // The first update only counts. From the second on, the token is cancelled
                        // inside the update callback, and any exception from Cancel is kept in
                        // thrown instead of reaching the driver.
                        if (updates++ > 0)
                        {
                            cancel.Cancel();
                        }
                    }
                    catch (Exception e)
                    {
                        thrown = e;
                    }
                    // The value condition never holds, so only the state condition can end the
                    // wait.
                    return false;
                }, "never");
                SynchronizationContext.SetSynchronizationContext(former);
                var update = await waiting;

                // The wait must end with the Running state it saw, not as cancelled, and Cancel
                // must not have thrown.
                Assert.Null(thrown);
                Assert.Equal(eDriverState.Running, update.Item1);
            }
        }

        [Fact]
        public async Task DeviceWithAnotherFParReportsACrcErrorAndTheHostStaysFailSafe()
        {
            Registrations.EnsureRegistered();
            var channel = new BlackChannel(isConnected: true);
            // The device's FPar has a different IPar from the host's, so their parameters disagree
            // and neither side reaches OK.
            using (new SimuDevice(new FPar(Destination, IPar.eConfig.Propane), channel))
            using (var host = new HostDriver(new FPar(Destination), channel))
            {
                // HasFlag with the combined value holds only when both the device and host CRC
                // flags are set.
                await host.WaitForStateAsync(Timeout(), s => s.HasFlag(eDriverState.DeviceCrc | eDriverState.HostCrc));

                Assert.False(host.CommunicationState.PROFIsafeOK);
                Assert.True(float.IsNaN(host.PvFromDevice.Value));
            }
        }

        [Fact]
        public async Task ABadCrcSendsTheHostToFailSafeAndRestartsTheConsecutiveNumber()
        {
            var channel = new BlackChannel(isConnected: true);
            var fpar = new FPar(Destination);
            using (var host = new HostDriver(fpar, channel))
            {
                // Returns with the host at OK and at least four answers given; the returned
                // request is the one the spoiled reply answers.
                var request = await AnswerUntilOkAsync(host, channel, fpar, new List<IProfisafeMessageDevice>());

                var bad = Reply(request, fpar);
                // Flipping the lowest CRC bit makes an otherwise correct answer fail the host's
                // check.
                bad.Crc ^= 1;
                channel.Uplink.Enqueue(bad);
                request = await channel.ReceiveAsync<IProfisafeMessageHost>(Timeout());

                AssertFailSafe(host);
                // After the bad answer the host asks the device to activate fail-safe values and
                // reset its consecutive number, and the counter restarts at zero.
                Assert.True(request.ControlByte.activate_FV);
                Assert.True(request.ControlByte.R_cons_nr);
                Assert.Equal(0u, request.VirtualNumber.Counter);
            }
        }

        [Fact]
        public async Task AStaleConsecutiveNumberSendsTheHostToFailSafeWhileARepeatedAnswerIsRequestedAgain()
        {
            var channel = new BlackChannel(isConnected: true);
            var fpar = new FPar(Destination);
            var answers = new List<IProfisafeMessageDevice>();
            using (var host = new HostDriver(fpar, channel))
            {
                var request = await AnswerUntilOkAsync(host, channel, fpar, answers);
                var counter = request.VirtualNumber.Counter;

                // Resending the last answer repeats one the host already took; the host stays OK
                // and repeats its request with the same control byte and counter.
                channel.Uplink.Enqueue(answers[answers.Count - 1]);
                var repeated = await channel.ReceiveAsync<IProfisafeMessageHost>(Timeout());
                Assert.True(host.CommunicationState.PROFIsafeOK);
                Assert.Equal(request.ControlByte.B, repeated.ControlByte.B);
                Assert.Equal(counter, repeated.VirtualNumber.Counter);

                // An answer from three steps back carries an older monitoring number, which puts
                // the host in fail-safe with the HostCrc flag set.
                channel.Uplink.Enqueue(answers[answers.Count - 3]);
                await channel.ReceiveAsync<IProfisafeMessageHost>(Timeout());
                AssertFailSafe(host);
            }
        }

        private static async Task<IProfisafeMessageHost> AnswerUntilOkAsync(HostDriver host, BlackChannel channel, FPar fpar,
                                                                            List<IProfisafeMessageDevice> answers)
        {
            var request = await channel.ReceiveAsync<IProfisafeMessageHost>(Timeout());
            // Answers every request until the host is OK and at least four answers are kept, so
            // callers can later resend the latest one or an older one.
            while (!host.CommunicationState.PROFIsafeOK || answers.Count < 4)
            {
                answers.Add(Reply(request, fpar));
                channel.Uplink.Enqueue(answers[answers.Count - 1]);
                request = await channel.ReceiveAsync<IProfisafeMessageHost>(Timeout());
            }
            Assert.True(host.PvFromDevice.Status.IsGood);
            return request;
        }

        // The answer of a device in step with the host: its toggle bit, R_cons_nr and monitoring number.
        private static IProfisafeMessageDevice Reply(IProfisafeMessageHost request, FPar fpar)
        {
            var cb = request.ControlByte;
            // Each status flag copies its counterpart in the control byte, so an answer to a
            // fail-safe request reports fail-safe active; every answer has the same five payload
            // bytes.
            var status = new StatusByte(0) { Toggle_d = cb.Toggle_H, cons_nr_R = cb.R_cons_nr, FV_activated = cb.activate_FV };
            return new ProfiSafeDeviceMessage(fpar, status, new MonitoringNumber(request.VirtualNumber.Counter),
                                              new byte[] { 0x80, 0x41, 0x20, 0, 0 });
        }

        private static void AssertFailSafe(HostDriver host)
        {
            // Fail-safe here means the HostCrc flag is set, OK is off, and the value from the
            // device is bad and NaN.
            Assert.True(host.State.HasFlag(eDriverState.HostCrc));
            Assert.False(host.CommunicationState.PROFIsafeOK);
            Assert.True(host.PvFromDevice.Status.IsBad);
            Assert.True(float.IsNaN(host.PvFromDevice.Value));
        }

        // A context of its own, as a busy UI thread has: a wait awaited in it goes on a little later, not inside the
        // update that ends it.
        private sealed class OwnContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                // Each posted callback runs on the thread pool 100 ms later instead of at once.
                Task.Delay(100).ContinueWith(_ => d(state));
            }
        }

        /// <summary>
        /// Each call makes a fresh source that cancels after 20 seconds.
        /// </summary>
        private static CancellationToken Timeout() => new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token;
    }
}
