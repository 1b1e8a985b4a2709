/*
 * Holds the `FPar` configuration and channel shared by PROFIsafe drivers and starts the derived
 * `StateMachineAsync` on a thread-pool task from the constructor. It owns the receive-timer
 * cancellation source that bounds each reply wait; `RestartTimer` re-arms it under a lock. `State`
 * raises `PropertyChanged` on each real change. `Stop` cancels the machine and the timer, stops
 * the channel and rethrows a faulted task's exception. `Dispose` unsubscribes, stops, then
 * disposes the channel.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Interfaces;
using common.Properties;
using common.Utilities;

namespace common.Communication.Profisafe.PS_Drivers.Implementations
{
    public abstract class ProfisafeDriverBase
    {
        public FPar Fpar { get; }
        public IPsChannel Channel { get; }

        /// <summary>
        /// True only when no error flag is combined with `Running`.
        /// </summary>
        protected bool RunningWithoutErrors => State == eDriverState.Running;

        private eDriverState _state = eDriverState.NotStarted;
        private Task _stateMachineTask;
        public Logger Logger { get; }
        protected Exception StateMachineException;
        /// <summary>
        /// Shared with the derived driver, which uses it both to build messages and for CRC checks.
        /// </summary>
        protected readonly MonitoringNumber Mnr = new MonitoringNumber();
        protected CancellationTokenSource ReceiveTimerCancellationTokenSource { get; private set; } = new CancellationTokenSource();
        private readonly object _receiveTimerLock = new object();
        protected CancellationTokenSource StateMachineTokenSource = new CancellationTokenSource();

        protected abstract Task StateMachineAsync(CancellationToken token);

        protected ProfisafeDriverBase([NotNull] FPar fpar, [NotNull] IPsChannel channel)
        {
            if (fpar == null) throw new ArgumentNullException(nameof(fpar));
            if (channel == null) throw new ArgumentNullException(nameof(channel));
            Logger = new Logger(GetType().Name);
            Fpar = fpar;
            Fpar.IPar0.PropertyChanged += IParOnPropertyChanged;
            Channel = channel;
            // Starting here requires a connected channel at construction; otherwise the
            // constructor throws `NotSupportedException`.
            Start();
        }

        private void IParOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Fpar.IPar0.GasValueFormat))
            {
                // The returned task is not awaited, so its outcome is not observed here.
                Channel.EnsureDataValueTypeAsync(Fpar.IPar0.GasValueFormat).ConfigureAwait(false);
            }
        }

        public virtual void Dispose()
        {
            Fpar.IPar0.PropertyChanged -= IParOnPropertyChanged;
            try
            {
                Stop();
            }
            finally
            {
                // Runs even when `Stop` rethrows the state machine's exception.
                Channel?.Dispose();
            }
        }


        public eDriverState State
        {
            get { return _state; }
            protected set
            {
                // Equal assignments raise no event, so waiters wake only on real changes.
                if (_state == value)
                {
                    return;
                }
                Logger.LogDebug($"State changes from {_state} -> {value}");
                _state = value;
                NotifyChanged();
            }
        }

        protected void Start()
        {
            if (Channel == null)
            {
                throw new NotSupportedException($"{nameof(Channel)} is null!");
            }
            if (!Channel.IsConnected)
            {
                throw new NotSupportedException($"{Channel} is not connected!");
            }
            // The timer is armed before the machine starts, so the first reply wait is already
            // bounded.
            RestartTimer();
            if (_stateMachineTask != null && !_stateMachineTask.IsCompleted)
            { 
                // A still-running machine is cancelled, and the new one gets a fresh source.
                StateMachineTokenSource.Cancel();
                StateMachineTokenSource = new CancellationTokenSource();
            }
            _stateMachineTask =
#pragma warning disable 4014
                Task.Run(() => StateMachineAsync(StateMachineTokenSource.Token), StateMachineTokenSource.Token);
#pragma warning restore 4014
        }

        public void Stop()
        {
            StateMachineTokenSource.Cancel();
            lock (_receiveTimerLock)
            {
                if (!ReceiveTimerCancellationTokenSource.IsCancellationRequested)
                {
                    ReceiveTimerCancellationTokenSource.Cancel();
                }
                ReceiveTimerCancellationTokenSource?.Dispose();
            }
            StateMachineTokenSource = new CancellationTokenSource();
            State = eDriverState.Stopped;
            Channel.Stop();
            // Surfaces a faulted state machine's `AggregateException` to the caller of `Stop`.
            if (_stateMachineTask.IsFaulted && _stateMachineTask.Exception != null)
            {
                throw _stateMachineTask.Exception;
            }
        }

        protected void RestartTimer()
        {
            lock (_receiveTimerLock)
            {
                // A cancelled source cannot be re-armed, so it is replaced. An active one is
                // re-armed by `CancelAfter`, which resets its delay. With `FwdTime` 500, the wait
                // expires 500 ms after the latest call.
                if (ReceiveTimerCancellationTokenSource.IsCancellationRequested)
                {
                    ReceiveTimerCancellationTokenSource = new CancellationTokenSource();
                }
            }
            ReceiveTimerCancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(Fpar.FwdTime));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void NotifyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
