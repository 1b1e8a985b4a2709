/*
 * Runs a firmware download to a device bootloader over a service port and tracks the bootloader's
 * state from what the port receives. SetServicePort hooks the port's text and message events into
 * the abstract CheckIncomingData overloads. In those, derived classes parse replies and set
 * BootLoaderState, whose setter raises BootloaderReady on Ready and switches the port into
 * bootloader serial mode. A download waits for Ready, sends the mode and size, then streams
 * 512-byte pages that must each be acknowledged with FWD_RX_OK. It then sends the CRC32 and polls
 * for the final acknowledgement, retrying the whole sequence on most failures, and Dispose stops
 * event handling and detaches the port.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using common.Properties;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;

namespace common.Bootloader
{
    public abstract class BootloaderBase : IBootloader
    {
        #region Constants

        /// <summary>
        /// Bytes per page write; each page waits for its own FWD_RX_OK, and progress is reported
        /// once every ten pages.
        /// </summary>
        protected const int PAGE_SIZE = 512;
        /// <summary>
        /// Replies polled for after the CRC is sent: E aborts with a CRC failure, while v and f
        /// only report progress.
        /// </summary>
        protected const string FWD_E = "E";
        protected const string FWD_VERIFY = "v";
        protected const string FWD_FLASHING = "f";

        /// <summary>
        /// Acknowledgement expected after the start command, after each page and after the CRC;
        /// Rev2 uses "R" and Rev3 uses "o".
        /// </summary>
        protected abstract string FWD_RX_OK { get; }

        #endregion

        private eBootLoaderState _bootLoaderState;

        /// <summary>
        /// Text gathered by derived classes across TextReceived events, so a signature split over
        /// several chunks can still be matched; derived classes clear it themselves.
        /// </summary>
        protected string UnprocessedText;

        protected abstract Logger Log { get; }

        /// <summary>
        ///     Occurs when BootLoaderState is set to something with BootLoaderState.Ready, eg. when bootloader is ready to
        ///     accept firmware.
        /// </summary>
        public event EventHandler<EventArgs> BootloaderReady;

        public event PropertyChangedEventHandler PropertyChanged;

        public IServicePort ServicePort { get; private set; }


        private bool _isDisposed;

        /// <summary>
        /// PropertyChanged is raised only when this becomes true.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
            private set
            {
                _isDisposed = value;
                if (value)
                {
                    OnPropertyChanged("IsDisposed");
                }
            }
        }

        protected BootloaderBase(IServicePort servicePort)
        {
            SetServicePort(servicePort);
        }

        /// <summary>
        /// Detaches from the previous port first, so calling this again never leaves handlers
        /// attached twice; a null port leaves the object listening to nothing.
        /// </summary>
        public void SetServicePort(IServicePort servicePort)
        {
            Unsubscribe();
            ServicePort = servicePort;
            if (servicePort != null)
            {
                ServicePort.MessageReceived += OnMessageReceived;
                ServicePort.TextReceived += OnTextReceived;
            }
        }


        private void Unsubscribe()
        {
            if (ServicePort != null)
            {
                ServicePort.MessageReceived -= OnMessageReceived;
                ServicePort.TextReceived -= OnTextReceived;
            }
        }

        /// <summary>
        /// After Dispose, incoming text and messages are dropped rather than parsed.
        /// </summary>
        private void OnTextReceived(object sender, SerialTextReceivedEventArgs e)
        {
            if (!IsDisposed)
            {
                CheckIncomingData(e.NewData);
            }
        }


        private void OnMessageReceived(object sender, GS01EventArgs e)
        {
            if (!IsDisposed)
            {
                CheckIncomingData(e.Message);
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public eBootLoaderState BootLoaderState
        {
            get { return _bootLoaderState; }
            protected set
            {
                // Ignore duplicate updates
                if (value == _bootLoaderState)
                {
                    return;
                }
                // A change after Dispose is still applied; it is only logged as a warning.
                if (IsDisposed)
                {
                    Log.LogWarning("BootLoaderState set after Dispose...");
                }

                Log.LogInfo("BootLoaderState changed from {0} to {1}", _bootLoaderState, value);
                _bootLoaderState = value;


                // Raise BootloaderReady if necessary:
                if (_bootLoaderState == eBootLoaderState.Ready)
                {
                    // Raised synchronously inside the setter, before PropertyChanged, so a pending
                    // wait in VerifyBootloaderReadyAsync can complete as soon as a derived parser
                    // reports Ready.
                    OnBootloaderReady();
                }

                // ApplicationStarted is the only state that leaves the port's serial mode
                // untouched.
                if (ServicePort != null && _bootLoaderState != eBootLoaderState.ApplicationStarted)
                {
                    // Force bootloader serial mode from now on
                    ServicePort.SerialMode = eSerialMode.BootLoader;
                }

                OnPropertyChanged("BootLoaderState");
            }
        }

        public string Version { get; protected set; }

        public void ApplicationStarted()
        {
            BootLoaderState = eBootLoaderState.ApplicationStarted;
        }

        public abstract void CheckIncomingData(ServicePortMessage msg);
        public abstract void CheckIncomingData(string text);

        /// <summary>
        /// Attaches to the given port only for this download and detaches in the finally block,
        /// even on failure; ServicePort still refers to that port afterwards because Unsubscribe
        /// only removes handlers.
        /// </summary>
        public async Task DownloadFirmwareAsync(IServicePort servicePort, FirmwareInfo fw)
        {
            try
            {
                SetServicePort(servicePort);
                await DownloadFirmwareWithRetryAsync(fw).ConfigureAwait(false);
            }
            finally
            {
                Unsubscribe();
            }
        }

        /// <summary>
        /// Uses the port already set and stays subscribed afterwards.
        /// </summary>
        public async Task DownloadFirmwareAsync(FirmwareInfo fw)
        {
            await DownloadFirmwareWithRetryAsync(fw).ConfigureAwait(false);
        }


        /// <summary>
        /// Each failure not rethrown below retries with one fewer attempt. With the default of 2, a
        /// failure waits up to 2 s and retries with 1, the next failure waits up to 120 s and
        /// retries with 0, and a third failure is rethrown, with a TimeoutException wrapped in a
        /// new one.
        /// </summary>
        private async Task DownloadFirmwareWithRetryAsync(FirmwareInfo fw, int retryCount = 2)
        {
            try
            {
                await VerifyBootloaderReadyAsync();
                await FwDownloadAsync(fw).ConfigureAwait(false);
                Log.LogInfo(string.Format("Firmware {0} downloaded ok.", fw));
            }
            catch (TimeoutException) when (IsDisposed)
            {
                // Rev3Bootloader disposes itself when it sees a Rev2 signature, so a timeout after
                // disposal is reported as the wrong bootloader instead of being retried.
                Log.LogInfo("Download firmware failed - we are disposed. Did we detect anoter bootloader?");

                throw new WrongBootloaderException();
            }
            catch (WrongBootloaderException)
            {
                // Wrong bootloader and unsupported operations are rethrown at once, never retried.
                throw;
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (retryCount == 0)
                {
                    if (ex is TimeoutException)
                    {
                        throw new TimeoutException("FW download timed out", ex);
                    }
                    throw;
                }

                string retrystr = string.Format("FwDownload failed: {0}. Retrying {1} more times", ex.Message,
                    retryCount);

                // Listeners get the retry notice at progress 0 before the wait starts.
                OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(0, retrystr));

                Log.LogWarning(retrystr);

                TimeSpan delay = (retryCount > 1) ? TimeSpan.FromSeconds(2) : TimeSpan.FromSeconds(120);
                

                Task delayTask = Task.Delay(delay);
                // WhenAny lets a reset event reported by the port end the wait before the delay
                // runs out; the result of neither task is inspected, and the retry follows either
                // way.
                Task resetEventArrived = ServicePort.WaitForResetEventAsync(() => Task.FromResult(true), delay.AsCancellationToken());

                await Task.WhenAny(delayTask, resetEventArrived);

                await DownloadFirmwareWithRetryAsync(fw, retryCount - 1).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns at once if already Ready; otherwise writes "?" to the port as the trigger and
        /// waits up to 5 seconds for BootloaderReady.
        /// </summary>
        protected async Task VerifyBootloaderReadyAsync()
        {
            if (BootLoaderState == eBootLoaderState.Ready)
            {
                Log.LogDebug("Bootloader claims to be ready...");
                return;
            }

            await BootloaderReady.WaitForEventAsync(
                handler => BootloaderReady += handler,
                handler => BootloaderReady -= handler,
                Log, 5.AsSeconds().AsCancellationToken(),
                () => Task.Run(() =>
                {
                    ServicePort.Write("?"); 
                })
                , "BootloaderReady");
        }

        /// <summary>
        /// The start command must be acknowledged before pages are sent, and the CRC goes out only
        /// after the last page. Any failure after the start sets the state to Reset before
        /// rethrowing.
        /// </summary>
        protected async Task FwDownloadAsync(FirmwareInfo firmware, eDownloadMode mode = eDownloadMode.Flash)
        {
            if (!firmware.Size.HasValue)
            {
                throw new FirmwareDownloadException("Size on firmware was null!");
            }

            await StartDownloadAsync(firmware.Size.Value, mode);

            // While Flashing, Rev2Bootloader stops treating an incoming "R" as a reset, since "R"
            // is also its page acknowledgement.
            BootLoaderState = eBootLoaderState.Flashing;
            try
            {
                OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(0, "Downloading FW..."));

                // The loop runs up to Size, but each write length comes from Bytes.Length. For a
                // 1300-byte image, pages start at 0, 512 and 1024, and the last write is min(512,
                // 1300 - 1024) = 276 bytes.
                for (int ix = 0; ix < firmware.Size; ix += PAGE_SIZE)
                {
                    // Every 5120 bytes; for example, at ix 5120 of a 20480-byte image the reported
                    // progress is 0.25.
                    if (ix % (10 * PAGE_SIZE) == 0)
                    {
                        OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs((double)ix / (double)firmware.Size, null));
                    }

                    // Copy so the write lambda sees this page's offset rather than the shared loop
                    // variable.
                    int ix1 = ix;
                    // Writes the page and waits up to 2 seconds for the reply string.
                    string firmwareReply = await ServicePort.ReadStringAsync(() => ServicePort.Write(firmware.Bytes, ix1, Math.Min(PAGE_SIZE, firmware.Bytes.Length - ix1)),
                        2.AsSeconds().AsCancellationToken(), null, null, true);

                    // The error names the zero-based page, ix / 512.
                    if (firmwareReply != FWD_RX_OK)
                    {
                        throw new FirmwareDownloadException(
                            "Firmware download problem at page {0}. GS01 response was '{1}'"
                                .SafeStringFormat(ix / PAGE_SIZE, firmwareReply));
                    }
                }
                await WriteFinalCrcAndWaitForVerifyAsync(firmware);
            }
            catch
            {
                BootLoaderState = eBootLoaderState.Reset;
                throw;
            }
        }

        /// <summary>
        /// Sends the 4-byte CRC32 once, in BitConverter's machine byte order, then reads replies
        /// until FWD_RX_OK arrives, an E arrives, or 300 replies pass without an acknowledgement.
        /// Each read has its own 10-second limit. Whatever the outcome, the finally block leaves
        /// the port in WaitForReset mode.
        /// </summary>
        private async Task WriteFinalCrcAndWaitForVerifyAsync(FirmwareInfo firmware)
        {
            if (!firmware.FileCrc32.HasValue)
            {
                throw new FirmwareDownloadException("CRC32 on firmware was null!");
            }

            await Task.Delay(100.AsMilliseconds());

            try
            {
                int waitCount = 0;
                string bootloaderReply;
                do
                {
                    // Copy of the counter for the lambda; only the first read writes the CRC, and
                    // later reads only wait for further status replies.
                    int count = waitCount;
                    bootloaderReply = await ServicePort.ReadStringAsync(
                        () =>
                        {
                            if (count == 0)
                            {
                                ServicePort.Write(BitConverter.GetBytes(firmware.FileCrc32.Value), 0, 4);
                            }
                        },
                        10.AsSeconds().AsCancellationToken(),
                        null, "Waiting for OK on CRC", false);


                    if (bootloaderReply == FWD_RX_OK)
                    {
                        // This will discard bootloader messages left in buffer
                        ServicePort.ReadExistingSerialData();
                        OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(1.0, "Firmware download complete"));
                        return;
                    }

                    // v and f hold progress at 0.99; unknown replies are only logged and still
                    // count toward the 300-reply limit.
                    switch (bootloaderReply)
                    {
                        case FWD_VERIFY:
                            OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(0.99, "Verifying..."));
                            break;
                        case FWD_FLASHING:
                            OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(0.99, "Flashing..."));
                            break;
                        case FWD_E:
                            throw new FirmwareDownloadException("CRC check failed!");
                        default:
                            Log.LogDebug(bootloaderReply);
                            break;
                    }
                    waitCount++;
                } while (bootloaderReply != FWD_RX_OK && waitCount < 300);


                throw new FirmwareDownloadException(
                    string.Format("Timed out waiting for '{0}' response on CRC", FWD_RX_OK));
            }
            finally
            {
                ServicePort.SerialMode = eSerialMode.WaitForReset;
            }
        }

        public event EventHandler<FirmwareDownloadEventArgs> FirmwareDownloadChanged;

        /// <summary>
        /// Non-empty messages are logged at debug level before subscribers are called;
        /// progress-only events pass a null message.
        /// </summary>
        protected void OnFirmwareDownloadChanged(FirmwareDownloadEventArgs e)
        {
            // ReSharper disable once InlineIfStatement
            if (!String.IsNullOrEmpty(e.Message)) Log.LogDebug(e.Message);
            if (FirmwareDownloadChanged != null)
                FirmwareDownloadChanged(this, e);
        }

        /// <summary>
        /// Waits for BootloaderReady with a 10-second default; a given token replaces the timeout
        /// entirely. If the wait is cancelled while the state is already Ready, that counts as
        /// success; otherwise it becomes a TimeoutException naming the current state.
        /// </summary>
        private async Task WaitForBootloaderReadyAsync(Func<Task> actionThatTriggersBootloaderReady,
            TimeSpan? timeOut = null, CancellationToken? cancellationToken = null)
        {
            try
            {
                TimeSpan waitTimeOut = timeOut ?? 10.AsSeconds();
                CancellationToken useCancellationToken =
                    cancellationToken ??
                    new CancellationTokenSource(waitTimeOut).Token;
                await BootloaderReady.WaitForEventAsync(
                    h => BootloaderReady += h,
                    h => BootloaderReady -= h,
                    Log, useCancellationToken,
                    actionThatTriggersBootloaderReady, "BootloaderReady");
            }
            catch (TaskCanceledException)
            {
                if (BootLoaderState == eBootLoaderState.Ready)
                {
                    Log.LogDebug("Timed out waiting for bootloader ready event, but BootloaderState is Ready, proceeding");
                    return;
                }
                throw new TimeoutException(string.Format("Timed out waiting for bootloader ready event, BootloaderState is {0}", BootLoaderState));
            }
        }

        /// <summary>
        /// True only in Reset or Ready.
        /// </summary>
        protected bool IsInBootloader
        {
            get { return (BootLoaderState == eBootLoaderState.Reset) || (BootLoaderState == eBootLoaderState.Ready); }
        }

        public abstract eBootloaderRev BootloaderRev { get; }

        private void OnBootloaderReady()
        {
            if (BootloaderReady != null) BootloaderReady(this, EventArgs.Empty);
        }

        /// <summary>
        /// IsDisposed is set first so events still arriving are ignored; then subscriber lists are
        /// cleared and the port is detached and set to null.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            BootloaderReady = null;
            FirmwareDownloadChanged = null;
            SetServicePort(null);
        }

        public override string ToString()
        {
            return string.Format("{0}:ServicePort: {1}, BootLoaderState: {2}", GetType().Name, ServicePort,
                BootLoaderState);
        }

        /// <summary>
        /// Drains pending input, writes the mode as a single character, then writes the 4-byte size
        /// and expects FWD_RX_OK within 2 seconds; any other reply is reported at progress 0 and
        /// thrown.
        /// </summary>
        protected async Task StartDownloadAsync(uint firmwareSize, eDownloadMode mode)
        {
            await ReadAllExistingSerialDataAsync();

            Log.LogDebug("Starting FW download");
            OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(0, "Starting FW download"));

            ServicePort.Write(((char)mode).ToString());

            string startReply = await ServicePort.ReadStringAsync(
                () => ServicePort.Write(BitConverter.GetBytes(firmwareSize), 0, 4),
                2.AsSeconds().AsCancellationToken(), null, null, false);

            if (startReply != FWD_RX_OK)
            {
                string problem = "Unexpected response '{0}' to 'f' command".SafeStringFormat(startReply.AsAsciiTextSafe());
                OnFirmwareDownloadChanged(new FirmwareDownloadEventArgs(0, problem));
                throw new FirmwareDownloadException(problem);
            }
        }

        /// <summary>
        /// Waits 100 ms and reads what is buffered. If anything arrived, it waits another second
        /// and reads again, so a reply still streaming in is also discarded; the total is only
        /// logged.
        /// </summary>
        private async Task ReadAllExistingSerialDataAsync()
        {
            await Task.Delay(100);

            string existing = ServicePort.ReadExistingSerialData();
            if (!string.IsNullOrEmpty(existing))
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
            existing += ServicePort.ReadExistingSerialData();

            Log.LogDebug("ReadAllExistingSerialData: RX: '{0}'", existing.AsAsciiTextSafe());
        }
    }
}
