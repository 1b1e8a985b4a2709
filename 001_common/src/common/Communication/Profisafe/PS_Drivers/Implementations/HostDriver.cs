/*
 * Runs the host side of a PROFIsafe exchange as a state machine and publishes the decoded process
 * value to waiting callers. Each loop pass handles one `HState`. Send states build a host message
 * from `_cb`, `Mnr` and the empty output data, then await the device reply under the base class's
 * receive timer. Check states test the reply's toggle, consecutive number and CRC, and the `T*`
 * transition methods update the control byte, `Mnr`, the acknowledge flags and either the decoded
 * value or `FailsafeValue`. Callers await `WaitForStateAsync` or `WaitForPvUpdateAsync`, which
 * complete through `PropertyChanged` raised on the state machine thread. Every sent and received
 * frame is also logged and broadcast through the MvvmLight `Messenger` as `PsHostSentMessage` or
 * `PsHostReceivedMessage`.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using common.Communication.DataFormat.PV;
using common.Communication.ISA100.Generic;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Interfaces;
using common.Communication.Profisafe.Message;
using common.Properties;
using common.Utilities;
using GalaSoft.MvvmLight.Messaging;
using Timer = System.Timers.Timer;

namespace common.Communication.Profisafe.PS_Drivers.Implementations
{
    /// <summary>
    /// `_psState`, the acknowledge flags and `_cb` are changed only by `StateMachineAsync` and the
    /// transition methods it calls, so they are touched by one loop at a time.
    /// </summary>
    public sealed class HostDriver : ProfisafeDriverBase, IHostDriver, INotifyPropertyChanged, IProfIsafeDriver, IDisposable
    {
        /// <summary>
        /// `PROFIsafeOK` is set true by `T4NormalFlow`, false by `SetFv`, and recomputed from the
        /// reply by `V_activation`.
        /// </summary>
        public CommunicationState CommunicationState { get; } = new CommunicationState();

        readonly ControlByte _cb = new ControlByte(0);
        /// <summary>
        /// The array is readonly and has zero length, so every host message is built, and logged,
        /// with an empty output payload.
        /// </summary>
        readonly byte[] _fOutputData = {};

        IProfisafeMessageHost _lastCreatedPacket;
        IProfisafeMessageDevice _lastReceivedPacket;
        /// <summary>
        /// Readers see `FailsafeValue` (Bad status, NaN) until a reply passes the checks and
        /// `UsePVi` decodes it.
        /// </summary>
        PvGeneric _pvFromDevice = SensorDataHandler.FailsafeValue;

        /// <summary>
        /// The default enum value is `HostSystemStart1`, so the loop's first pass runs
        /// `T1Starting`.
        /// </summary>
        HState _psState;
        /// <summary>
        /// Set only by `T19OaNotOK`, and only when `_oAc` is still false. `HostCheckDeviceAck10`
        /// needs both this and `_oAc` to take `T17OaOk`.
        /// </summary>
        bool _oAce;
        /// <summary>
        /// Recomputed after every received reply by `AckOnOAifFaultIsCleared`. It is true exactly
        /// when `_oaReqS` was set at that moment.
        /// </summary>
        bool _oAc;
        /// <summary>
        /// True after `SetFv`, or when `V_activation` sees `FV_activated` or `Device_Fault` in the
        /// reply. It feeds the `PROFIsafeOK` result.
        /// </summary>
        bool _fvActivatedS;
        /// <summary>
        /// Mirrors `_cb.OA_Req`: set by `T19OaNotOK` and cleared by `T17OaOk`, `T18AckNotOk` and
        /// `T20Timeout`.
        /// </summary>
        bool _oaReqS;

        /// <summary>
        /// The base constructor runs before this body and already calls `Start`, so the state
        /// machine task is running when these checks execute.
        /// </summary>
        public HostDriver([NotNull] FPar fpar, [NotNull] IPsChannel channel) : base(fpar, channel)
        {
            if (fpar == null) throw new ArgumentNullException(nameof(fpar));
            if (channel == null) throw new ArgumentNullException(nameof(channel));
        }

        public PvGeneric PvFromDevice {
            get { return _pvFromDevice; }
            // There is no equality check, so every assignment raises `PropertyChanged`. Waiters
            // are woken even when the same value is published again.
            private set {
                Logger.LogDebug($"PvFromDevice updated({_pvFromDevice}->{value})");
                _pvFromDevice = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Null until the first reply arrives. Only the timeout message in `WaitForUpdateAsync`
        /// reads it.
        /// </summary>
        StatusByte StatusByte => _lastReceivedPacket?.StatusByte;

        public async Task<eDriverState> WaitForStateAsync(CancellationToken token, Func<eDriverState, bool> condition,
            string conditionMsg = null)
        {
            // Checking first means an already-satisfied condition returns at once, instead of
            // waiting for a change that may never come.
            if (condition.Invoke(State))
            {
                Logger.LogDebug($"{nameof(WaitForStateAsync)} returns immediately - condition {conditionMsg} allready satisfied");
                return State;
            }
            // The value condition is null, so only a state match or a stop ends the wait, and
            // `Item1` carries the state.
            var tuple = await WaitForUpdateAsync(token, condition, conditionMsg, null, null);
            return tuple.Item1;
        }


        public async Task<PvGeneric> WaitForPvUpdateAsync(CancellationToken token, Func<PvGeneric, bool> condition, string conditionMsg = null)
        {
            // A `PvFromDevice` change that satisfies the condition returns it in `Item2`. In that
            // tuple `Item1` is `eDriverState.Null`.
            var tuple = await WaitForUpdateAsync(token, null, null, condition, conditionMsg);
            return tuple.Item2;
        }

        /// <summary>
        /// Completes on the first matching event. A state match yields `(State, null)`, a value
        /// match yields `(eDriverState.Null, value)`, and a change to `Stopped` faults the wait.
        /// Cancelling the token surfaces as `TimeoutException`. For example, waiting for `s =&gt; s
        /// == Running` while the state is `NotStarted` completes when the setter raises "State"
        /// with `Running`.
        /// </summary>
        public async Task<Tuple<eDriverState, PvGeneric>> WaitForUpdateAsync(CancellationToken token, Func<eDriverState, bool> stateCondition, string stateConditionMsg, Func<PvGeneric, bool> pvCondition, string pvConditionMsg)
        {
            var tcs = new TaskCompletionSource<Tuple<eDriverState, PvGeneric>>();
            if (pvCondition==null && stateCondition==null)
            {
                throw new ArgumentException($"{nameof(stateCondition)} and {nameof(pvCondition)} cannot both be null!");
            }

            // Runs on whichever thread raises `PropertyChanged`. `TrySet*` makes every event after
            // the first completion a no-op.
            PropertyChangedEventHandler onPropertyChanged = (sender, args) =>
            {
                // The state condition is tested on every property change, so a `PvFromDevice`
                // notification can also complete a state wait.
                if (stateCondition?.Invoke(State) ?? false)
                {
                    tcs.TrySetResult(new Tuple<eDriverState, PvGeneric>(State, null));
                }
                if (args.PropertyName == nameof(PvFromDevice))
                {
                    var tmpRes = new Tuple<eDriverState, PvGeneric>(eDriverState.Null, PvFromDevice);
                    if (pvCondition?.Invoke(PvFromDevice) ?? false)
                    {
                        tcs.TrySetResult(tmpRes);
                    }
                    else if (pvCondition != null)
                    {
                        Logger.LogDebug($"{nameof(WaitForUpdateAsync)} - {PvFromDevice} does not match {pvConditionMsg}");
                    }
                }
                else if (args.PropertyName == nameof(State))
                {

                    if (stateCondition?.Invoke(State) ?? false)
                    {
                        tcs.TrySetResult(new Tuple<eDriverState, PvGeneric>(State, null));
                    }
                    else if (stateCondition != null)
                    {
                        Logger.LogDebug($"{nameof(WaitForUpdateAsync)} - {State} does not match {stateConditionMsg}");
                    }
                    // If the state condition matched `Stopped`, `TrySetResult` above has already
                    // won and this exception is ignored. Otherwise a value wait also ends here.
                    if (State == eDriverState.Stopped)
                    {
                        tcs.TrySetException(StateMachineException ?? new Exception(
                                                $"StateMachine stopped without Exception - no point waiting for updates..."));
                    }
                }
            };
            // The handler is subscribed before the state is re-checked, so a change between the
            // caller's check and the subscription is not lost.
            PropertyChanged += onPropertyChanged;
            if (stateCondition?.Invoke(State) ?? false)
            {
                tcs.TrySetResult(new Tuple<eDriverState, PvGeneric>(State, null));
            }
            try
            {
                // Disposing the registration when the wait ends removes the cancel callback from
                // the token.
                using (token.Register(() => { tcs.TrySetCanceled(); }))
                {
                    return await tcs.Task;
                }
            }
            catch (TaskCanceledException)
            {
                // Token cancellation is reported as a timeout, carrying the last status byte and
                // value for diagnosis.
                throw new TimeoutException($"Timeout waiting for PROFIsafe update, StatusByte={StatusByte}. Value={PvFromDevice}. Condition: {pvConditionMsg} {stateConditionMsg}");
            }
            finally
            {
                // Unsubscribes on every outcome, so finished waits leave no handlers on the
                // driver.
                PropertyChanged -= onPropertyChanged;
            }
        }


        /// <summary>
        /// Compares the host's `R_cons_nr` flag with the device's `cons_nr_R` echo. Before any
        /// reply the lifted comparison with null yields false.
        /// </summary>
        bool ConsNumberIsOk => _cb?.R_cons_nr == _lastReceivedPacket?.StatusByte?.cons_nr_R;

        /// <summary>
        /// Matches the device's `Toggle_d` against the host's `Toggle_H`.
        /// </summary>
        bool ToggleIsOk => _lastReceivedPacket.StatusByte.Toggle_d == _cb.Toggle_H;



        /// <summary>
        /// One pass per loop iteration. Send states await a reply, check states judge the stored
        /// `_lastReceivedPacket`, and each `T*` method chooses the next `_psState`.
        /// </summary>
        protected override async Task StateMachineAsync(CancellationToken token)
        {
            Logger.LogDebug("Starting PS Host - First making sure GasValue format is OK");
            // Runs before the try block. If it fails, `State` never reaches `Running` and the task
            // faults with that exception.
            await Channel.EnsureDataValueTypeAsync(Fpar.IPar0.GasValueFormat);
            Logger.LogDebug("OK - Starting");

            State = eDriverState.Running;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    switch (_psState)
                    {
                        case HState.HostSystemStart1:
                            T1Starting();
                            break;
                        case HState.HostPrepareMessage2AndAwaitDeviceAck3:
                            try
                            {
                                await SendAndWaitForMessageAsync();
                            }
                            catch (Exception e) when (e is TimeoutException || e is OperationCanceledException)
                            {
                                // A receive-timer expiry skips the reply checks entirely and goes
                                // to recovery.
                                T10Timeout();
                                break;
                            }
                            // Replies that fail this test leave the state unchanged and the same
                            // message is resent. The timer is not restarted here, so repeated
                            // mismatches end in `T10Timeout`.
                            if (_lastReceivedPacket != null && _lastReceivedPacket.StatusByte.Toggle_d && ConsNumberIsOk)
                            {
                                T3NormalFlow();
                            }
                            break;
                        case HState.HostCheckDeviceAck4:
                            // The CRC is checked against the current monitoring number.
                            if (!check_ack(Mnr.Counter))
                            {
                                T11AckNotOk();
                            }
                            else
                            {
                                T4NormalFlow();
                            }
                            break;
                        case HState.HostPrepareMessage5AndAwaitDeviceAck6:
                            try
                            {
                                await SendAndWaitForMessageAsync();
                            }
                            catch (Exception e) when (e is TimeoutException || e is OperationCanceledException)
                            {
                                T12Timeout();
                                break;
                            }
                            // A reply whose toggle differs from `Toggle_H` goes to
                            // `HostCheckDeviceAck7`, which checks the CRC against `Mnr.OldCounter`
                            // instead.
                            if (ToggleIsOk)
                            {
                                T6NormalFlow();
                            }
                            else
                            {
                                T7ToggleNotOk();
                            }
                            break;
                        case HState.HostCheckDeviceAck7:
                            if (check_ack(Mnr.OldCounter))
                            {
                                T8NormalFlow();
                            }
                            else
                            {
                                T14ErrorFlow();
                            }
                            break;

                        case HState.HostPrepareMessage8AndAwaitDeviceAck9:
                            try
                            {
                                await SendAndWaitForMessageAsync();
                            }
                            catch (Exception e) when (e is TimeoutException || e is OperationCanceledException)
                            {
                                T20Timeout();
                                break;
                            }
                            // Until both toggle and consecutive number match, the message is
                            // resent. If the timer fires first, `T20Timeout` runs.
                            if (ToggleIsOk && ConsNumberIsOk)
                            {
                                T16NormalFlow();
                            }
                            break;
                        case HState.HostCheckDeviceAck10:
                            if (check_ack(Mnr.Counter))
                            {
                                // Worked trace: after an error `_oaReqS` is false, so the next
                                // reply sets `_oAc` false and `T19OaNotOK` sets `OA_Req`,
                                // `_oaReqS` and `_oAce`. The following reply sets `_oAc` true, and
                                // if `check_ack` passes, `T17OaOk` returns to normal flow.
                                if (_oAc & _oAce)
                                {
                                    T17OaOk();
                                }
                                else
                                {
                                    Logger.LogDebug($"Inside {nameof(HState.HostCheckDeviceAck10)}. OA_C: {_oAc}, OA_C_e: {_oAce}");
                                    T19OaNotOK();
                                }
                            }
                            else
                            {
                                T18AckNotOk();
                            }
                            break;
                        case HState.HostWaitDelayTime11:
                            // Toggles and re-arms the timer, then goes straight to the resend
                            // state without sending anything itself.
                            _cb.Toggle();
                            RestartTimer();
                            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                StateMachineTokenSource.Token.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                // Stored before `State` changes, because the `Stopped` notification hands this
                // exception to waiters in `WaitForUpdateAsync`.
                StateMachineException = e;
                State = eDriverState.Stopped;
                // When cancellation was requested, the error is swallowed. Otherwise it is
                // rethrown, so the task faults and `Stop` can rethrow it.
                if (!token.IsCancellationRequested)
                {
                    Logger.Log(eLogLevel.Error, "Fatal error in statemachine: {0}", e);
                    throw;
                }
            }
            finally
            {
                Logger.LogInfo("Statemachine Stopped");

                if (State.HasFlag(eDriverState.Running))
                    State = eDriverState.Stopped;
            }
        }

        private void T1Starting()
        {
            SetFv();
            // The first message carries `Toggle_H` set, and the start state accepts only replies
            // with `Toggle_d` set.
            _cb.Toggle_H = true;
            _psState = HState.HostPrepareMessage2AndAwaitDeviceAck3;
        }

        private void T3NormalFlow()
        {
            RestartTimer();
            _psState = HState.HostCheckDeviceAck4;
        }

        private void T4NormalFlow()
        {
            // A successful acknowledge clears `R_cons_nr` and advances `Mnr` before the next
            // message is built.
            RunxH();
            _cb.Toggle();
            V_activation();
            _psState = HState.HostPrepareMessage5AndAwaitDeviceAck6;
            CommunicationState.PROFIsafeOK = true;
        }

        private void T6NormalFlow()
        {
            RestartTimer();
            // `HostCheckDeviceAck4` → `HostPrepareMessage5AndAwaitDeviceAck6` →
            // `HostCheckDeviceAck4` is the steady cycle while replies stay valid.
            _psState = HState.HostCheckDeviceAck4;
        }

        private void T7ToggleNotOk()
        {
            _psState = HState.HostCheckDeviceAck7;
        }

        private void T8NormalFlow()
        {
            V_activation();
            _psState = HState.HostPrepareMessage5AndAwaitDeviceAck6;
        }


        /// <summary>
        /// A startup timeout publishes `FailsafeValue`, inverts `Toggle_H`, resets the monitoring
        /// number, and enters the recovery send state with a fresh timer.
        /// </summary>
        private void T10Timeout()
        {
            Logger.LogDebug("....Timeout (T10)");
            RestartTimer();
            SetFv();
            _cb.Toggle_H = !_cb.Toggle_H;
            ResetxH();
            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
        }

        private void T11AckNotOk()
        {

            SetFv();
            _cb.Toggle();
            ResetxH();
            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
        }

        /// <summary>
        /// Does not restart the timer; `HostWaitDelayTime11` does that on the next pass.
        /// </summary>
        private void T12Timeout()
        {
            Logger.LogDebug("Timeout (T12)");
            SetFv();
            ResetxH();
            _psState = HState.HostWaitDelayTime11;
        }

        private void T14ErrorFlow()
        {
            RestartTimer();
            SetFv();
            _cb.Toggle();
            ResetxH();
            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
        }

        private void T16NormalFlow()
        {
            RestartTimer();
            _psState = HState.HostCheckDeviceAck10;

        }

        /// <summary>
        /// Also clears every acknowledge-request flag, so a new acknowledge sequence must start
        /// from `T19OaNotOK`.
        /// </summary>
        private void T20Timeout()
        {
            Logger.LogDebug("..Timeout(T20)");
            _cb.OA_Req = false;
            _oaReqS = false;
            _oAce = false;
            SetFv();
            _cb.Toggle();
            ResetxH();
            RestartTimer();
            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
        }

        private void T17OaOk()
        {
            _cb.OA_Req = false;
            _oAce = false;
            _oaReqS = false;
            _cb.Toggle();
            RunxH();
            V_activation();
            _psState = HState.HostPrepareMessage5AndAwaitDeviceAck6;
        }

        private void T18AckNotOk()
        {
            _cb.OA_Req = false;
            _oaReqS = false;
            _oAce = false;
            SetFv();
            _cb.Toggle();
            ResetxH();
            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
        }

        /// <summary>
        /// `_oAce` is set only when no acknowledge has been seen yet, so `T17OaOk` can run only
        /// after a later reply sets `_oAc`.
        /// </summary>
        private void T19OaNotOK()
        {
            _cb.OA_Req = true;
            _oaReqS = true;
            if (!_oAc) { _oAce = true; }
            SetFv();
            _cb.Toggle();
            RunxH();
            _psState = HState.HostPrepareMessage8AndAwaitDeviceAck9;
        }

        /// <summary>
        /// The receive-timer token bounds the channel wait. The state machine treats
        /// `TimeoutException` or `OperationCanceledException` from this call as a timeout
        /// transition.
        /// </summary>
        async Task SendAndWaitForMessageAsync()
        {
            string fstr = string.Format("FPar CRC:0c{0:X4} d:0x{1} s:0x{2:X4} wd(sec):{3} i:{4}",
                Fpar.FParCrc, 
                Fpar.FDestAddr?.ToString("X4"), 
                Fpar.FSourceAdd,
                Fpar.FwdTimeSeconds,
                Fpar.IPar0.Config);
            _lastCreatedPacket = new ProfisafeHostMessage(Fpar, _cb, Mnr, _fOutputData);
            var logSend = $"Host   --> MNR: 0x{Mnr.Counter:X6}, " +
                                             $"CB: 0x{_cb.B:X}({_cb}), " +
                                             $"CRC: {_lastCreatedPacket.Crc:X6}({fstr}), " +
                                             $"Msg: {_fOutputData.AsHexString()}";
            Logger.LogDebug(logSend);
            Messenger.Default.Send<PsHostSentMessage>(new PsHostSentMessage(this, logSend));
            if (ReceiveTimerCancellationTokenSource.IsCancellationRequested)
            {
                Logger.LogWarning("SendAndWaitForMessage called with ReceiveTimer allready cancelled!");
            }
            // Any other exception, including a failed cast of the reply, escapes the timeout
            // filters and stops the state machine.
            _lastReceivedPacket = (IProfisafeMessageDevice)await Channel.SendAndWaitForResponseAsync(_lastCreatedPacket, ReceiveTimerCancellationTokenSource.Token);
            var logRcve = $"Host   <-- MNR: 0x{Mnr.Counter:X6}, " +
                                             $"CB: 0x{_lastReceivedPacket.StatusByte.B:X}({_lastReceivedPacket.StatusByte}), " +
                                             $"CRC: {_lastReceivedPacket.Crc:X6}({fstr}), " +
                                             $"Msg: {_lastReceivedPacket.Payload.AsHexString()}";
            Logger.LogDebug(logRcve);
            Messenger.Default.Send<PsHostReceivedMessage>(new PsHostReceivedMessage(this, logRcve));
            // Runs after each reply that arrives, including ones that later fail the checks.
            AckOnOAifFaultIsCleared();
        }

        private void AckOnOAifFaultIsCleared()
        {
            if (_oaReqS)
            {
                _oAc = true;
                Logger.LogDebug("OA Ack is done");
            }
            else
            {
                _oAc = false;
            }
        }

        /// <summary>
        /// Publishes `FailsafeValue`, sets `activate_FV` in the next outgoing control byte, and
        /// drops `PROFIsafeOK`.
        /// </summary>
        private void SetFv()
        {
            UseFv();
            _cb.activate_FV = true;
            _fvActivatedS = true;
            CommunicationState.PROFIsafeOK = false;
        }

        private void UseFv()
        {
            UseFVi();
        }

        private void UseFVi()
        {
            PvFromDevice = SensorDataHandler.FailsafeValue;
        }

        private void UsePVi()
        {

            if (_lastReceivedPacket == null)
            {
                throw new NotSupportedException($"{nameof(UsePVi)} called, but lastReceived is null!");
            }
            // Replaces the published value with the device's decoded reading.
            PvFromDevice = SensorDataHandler.Decode(_lastReceivedPacket, Fpar.IPar0);
        }


        /// <summary>
        /// Converts device payloads to `PvGeneric` and holds the value published whenever the link
        /// is not trusted.
        /// </summary>
        static class SensorDataHandler
        {
            public static PvGeneric Decode(IProfisafeMessageDevice psMsgDevice, IPar ipar0)
            {
                // Payload byte 0 is the status byte, and a 16-bit integer is read starting at byte
                // 2.
                var sb = psMsgDevice.Payload[0];
                var offset = 2;
                var integerValue = psMsgDevice.Payload.AsInt16(ref offset);
                // Reset so the non-integer constructor parses the payload from its start.
                offset = 0;

                return ipar0.IsIntegerFlag() ?
                    new PvGeneric(sb, integerValue)
                        : new PvGeneric(psMsgDevice.Payload, ref offset);
            }

            public static readonly PvGeneric FailsafeValue = new PvGeneric(Isa100StatusByte.Bad, float.NaN);
        }

        private void V_activation()
        {

            // Either device flag forces `FailsafeValue` in place of the reading.
            if (_lastReceivedPacket.StatusByte.FV_activated | _lastReceivedPacket.StatusByte.Device_Fault)
            {
                UseFVi();
                _fvActivatedS = true;
            }
            else
            {
                UsePVi();
                _fvActivatedS = false;
            }

            // The host's `activate_FV` echoes the device's `Device_Fault`. For example,
            // `FV_activated` set with no fault gives `FailsafeValue`, `_fvActivatedS` true,
            // `activate_FV` false and `PROFIsafeOK` false.
            _cb.activate_FV = _lastReceivedPacket.StatusByte.Device_Fault;
            CommunicationState.PROFIsafeOK = !_fvActivatedS & !_cb.activate_FV;
        }

        /// <summary>
        /// Each of the three `State` error flags is either set or cleared on every call, so a
        /// recovered error clears its flag. The result is true only when the CRC matches and the
        /// device reports neither a CRC error nor a watchdog timeout.
        /// </summary>
        private bool check_ack(uint virtualNumber)
        {
            if (_lastReceivedPacket == null)
            {
                return false;
            }
            var validCRC = check_valid_input_crc(virtualNumber);
            var deviceCRC = _lastReceivedPacket.StatusByte.CE_CRC;
            var deviceWD = _lastReceivedPacket.StatusByte.WD_timeout;
            if (!validCRC)
            {

                State |= eDriverState.HostCrc;
            }
            else
            {
                State &= ~eDriverState.HostCrc;
            }

            if (deviceCRC)
            {
                State |= eDriverState.DeviceCrc;
            }
            else
            {
                State &= ~eDriverState.DeviceCrc;
            }

            if (deviceWD)
            {
                Logger.LogDebug("Device reports WD timeout");
                State |= eDriverState.DeviceTimeout;
            }
            else
            {

                State &= ~eDriverState.DeviceTimeout;
            }

            return validCRC && !deviceCRC && !deviceWD;
        }

        private bool check_valid_input_crc(uint virtualNumber)
        {
            if (_lastReceivedPacket == null)
            {
                return false;
            }
            // The CRC covers the `FPar` CRC, the given monitoring number, the payload and the
            // status byte, so a wrong counter fails the check just like corrupted data.
            int calcCRC = ProfIsafeCrc.psd_InputDataCRC(Fpar.FParCrc, virtualNumber, _lastReceivedPacket.Payload,
                _lastReceivedPacket.StatusByte.B);
            var isOk = calcCRC.ToString("x8") == _lastReceivedPacket.Crc.ToString("x8");
            if (!isOk)
            {
                Logger.LogDebug($"calcCRC: {calcCRC.ToString("x6")}, Decoded: {_lastReceivedPacket.Crc.ToString("X6")} - Host vnr: {virtualNumber.ToString("x6")}");
            }

            return isOk;
        }


        /// <summary>
        /// Used on every error path: requests a consecutive-number reset and restarts `Mnr`.
        /// </summary>
        private void ResetxH()
        {
            _cb.R_cons_nr = true;
            Mnr.Reset();
        }

        private void RunxH()
        {
            _cb.R_cons_nr = false;
            Mnr.Next();
        }


        /// <summary>
        /// Each prepare-and-await state is followed by the check state that judges its reply.
        /// </summary>
        private enum HState
        {
            HostSystemStart1,
            HostPrepareMessage2AndAwaitDeviceAck3,
            HostCheckDeviceAck4,
            HostPrepareMessage5AndAwaitDeviceAck6,
            HostCheckDeviceAck7,
            HostPrepareMessage8AndAwaitDeviceAck9,
            HostCheckDeviceAck10,
            HostWaitDelayTime11,
        }
    }

    /// <summary>
    /// Carries a level and text through the MvvmLight `Messenger` for logging recipients.
    /// </summary>
    public class LogMessage : MessageBase
    {
        public eLogLevel LogLevel { get; }
        public string Message { get; }

        /// <summary>
        /// Will be logged according to MessengerLogger implementation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="logLevel"></param>
        public LogMessage(object sender, string message, eLogLevel logLevel = eLogLevel.Debug) : base(sender)
        {
            LogLevel = logLevel;
            Message = message;
        }
    }

    /// <summary>
    /// A distinct type lets `Messenger` recipients register for sent frames separately from
    /// received ones.
    /// </summary>
    public class PsHostSentMessage : LogMessage
    {
        public PsHostSentMessage(object sender, string message) : base(sender, message)
        {

        }
    }

    public class PsHostReceivedMessage : LogMessage
    {
        public PsHostReceivedMessage(object sender, string message) : base(sender, message)
        {

        }

    }
}
