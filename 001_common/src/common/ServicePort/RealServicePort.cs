/*
 * Drives a serial link at 115200 baud, 8N1, and turns the incoming bytes into service-port
 * messages, text lines and reset notifications. Connect takes a resource lock, opens the port and
 * starts two workers. A reader task passes each chunk to ProcessReceivedData, and a thread drains
 * _rxMessageQueue, paced by a semaphore, to raise MessageReceived and TextReceived away from the
 * reader. ProcessReceivedData picks its handling from SerialMode, which incoming data, resets and
 * Write(string) move between binary, text, bootloader and reset states. Disconnect cancels the
 * shared token before it closes the port, and Dispose clears most handlers before it disconnects.
 */
using common.Bootloader;
using common.Communication;
using common.Communication.GSAP;
using common.Properties;
using common.ServicePort.Messages;
using common.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace common.ServicePort
{
    public class RealServicePort : IServicePort, IDisposable, ILockableResource
    {
        /// <summary>
        /// Static, so it is shared by every instance. It gates SerialPortDebug output and the
        /// stack-trace capture in the MessageReceived accessors, which costs time on each
        /// subscribe.
        /// </summary>
        public static bool SerialPortDebugEnabled { get; set; }

        /// <summary>
        /// Collects binary bytes across reads, so a message split over several chunks parses once
        /// it is complete. ReadServicePortData keeps parsing while bytes remain, so Codec.Parse
        /// must remove the bytes of each message it returns. Every access takes a lock on this
        /// list.
        /// </summary>
        private readonly List<byte> _serialData = new List<byte>();

        private readonly Logger _logger;
        /// <summary>
        /// Every non-empty received text line lands here, and ReadExistingSerialData drains it.
        /// </summary>
        private readonly BlockingCollection<string> _logData = new BlockingCollection<string>();
        /// <summary>
        /// Receives the pending text segment each time it contains a prompt (see ReadTextData).
        /// </summary>
        private readonly BlockingCollection<string> _serialPortData = new BlockingCollection<string>();

        /// <summary>
        /// ReadTimeout bounds the synchronous Read used by KickReader. WriteTimeout makes a write
        /// that can't finish within one second throw a TimeoutException.
        /// </summary>
        private readonly SerialPort _port = new SerialPort
        {
            BaudRate = 115_200,
            Parity = Parity.None,
            StopBits = StopBits.One,
            DataBits = 8,
            ReadTimeout = 5000,
            WriteTimeout = 1000,
            Handshake = Handshake.None
        };

        /// <summary>
        /// Created anew on every Connect and cancelled by Disconnect. Its token stops both the
        /// reader task and the event raiser loop.
        /// </summary>
        private CancellationTokenSource _serialPortReaderTokenSource;

        /// <summary>
        /// Parses the received bytes. Outgoing messages are encoded by the static
        /// ServicePortCodec.Encode instead.
        /// </summary>
        protected ServicePortCodec Codec { get; } = new ServicePortCodec();


        private eSerialMode _serialMode;
        /// <summary>
        /// Both counters only tag debug output, so related log lines can be matched.
        /// </summary>
        private int _processCounter;
        private int _messageCounter;

        /// <summary>
        /// Holds the text after the last newline seen, carried into the next ReadTextData call.
        /// </summary>
        private string _dataReceivedPartialLine = "";

        private Task _readerTask;
        /// <summary>
        /// Set by the reader task's continuation when the reader ends, in any state. Disconnect
        /// waits on it.
        /// </summary>
        private AutoResetEvent _readerIsStopped;

        /// <summary>
        /// Starting at tick 0 makes NeedsWakeup true for the very first message written.
        /// </summary>
        DateTime _timeOfLastWrite = new DateTime(0);
        readonly TimeSpan _detectorSleepTimeout = TimeSpan.FromSeconds(2);


        /// <summary>
        /// Field initializers have run before this body, including _portDisposed declared further
        /// down, so the handlers can use it. The logger is named after the port's current name and
        /// is renamed when ComPort changes.
        /// </summary>
        public RealServicePort()
        {
            _logger = new Logger(ComPort);
            _port.ErrorReceived += PortOnErrorReceived;
            _port.Disposed += (o, e) =>
            {
                _logger.LogDebug("SerialPort is disposed");
                // Lets Dispose wait until the SerialPort has really finished disposing.
                _portDisposed.Set();
            };

        }



        readonly AutoResetEvent _portDisposed = new AutoResetEvent(false);
        /// <summary>
        /// Counted only through the IServicePort accessors. SubscriberInfo reports it next to the
        /// real invocation list length, and the two can differ.
        /// </summary>
        int _subscribeCount = 0;
        /// <summary>
        /// Holds GS01EventArgs and SerialTextReceivedEventArgs in arrival order. Each Enqueue is
        /// paired with one semaphore Release, so the semaphore count matches the number of queued
        /// items.
        /// </summary>
        private readonly ConcurrentQueue<EventArgs> _rxMessageQueue = new ConcurrentQueue<EventArgs>();

        Thread _eventRaiserTask;
        readonly SemaphoreSlim _rxMessageQueueSemaphore = new SemaphoreSlim(0);

        protected event EventHandler<GS01EventArgs> MessageReceived;

        /// <summary>
        /// Explicit interface event. It adds the subscriber count and optional tracing around the
        /// protected MessageReceived, and the tracing names the subscribing caller from stack frame
        /// 1. It uses the same lock (this) as CancelResetTimer.
        /// </summary>
        event EventHandler<GS01EventArgs> IServicePort.MessageReceived
        {
            add
            {
                lock (this)
                {
                    _subscribeCount++;
                    if (SerialPortDebugEnabled)
                    {
                        MethodBase caller = new StackTrace().GetFrame(1).GetMethod();
                        SerialPortDebug($"MessageReceived[{_subscribeCount}] subscribing  {caller?.ReflectedType?.Name}.{caller?.Name}, {SubscriberInfo}");
                    }
                    MessageReceived += value;


                }
            }
            remove
            {
                lock (this)
                {
                    MessageReceived -= value;
                    _subscribeCount--;
                    if (SerialPortDebugEnabled)
                    {
                        MethodBase caller = new StackTrace().GetFrame(1).GetMethod();
                        SerialPortDebug($"MessageReceived[{_subscribeCount}] unsubscribed  {caller?.ReflectedType?.Name}.{caller?.Name}, {SubscriberInfo}");
                    }

                }
            }
        }

        /// <summary>
        /// Null when there are no handlers.
        /// </summary>
        private int? ActualSubscribers => MessageReceived?.GetInvocationList().Length;


        public event EventHandler<GS01EventArgs> MessageWritten;

        public event EventHandler<EventArgs> ConnectionStatusChanged;

        public event EventHandler<SerialTextReceivedEventArgs> TextReceived;

        public event EventHandler<GS01ErrorEventArgs> ErrorOccured;

        public event EventHandler<EventArgs> ResetDetected;

        public virtual bool IsConnected => _port.IsOpen;
        public Logger Logger => _logger;
        public IBootloader BootLoader { get; set; }

        /// <summary>
        /// Assigning the current name does nothing. Renaming an open port throws, because
        /// SerialPort can't switch ports while open. A successful rename also renames the logger,
        /// so log lines show the new port.
        /// </summary>
        public string ComPort
        {
            get { return _port.PortName; }
            set
            {
                if (_port.PortName == value)
                    return;

                if (_port.IsOpen)
                    throw new NotSupportedException("Cannot change port on open connection");

                _port.PortName = value;
                _logger.Name = value;
            }
        }

        /// <summary>
        /// Key under which the resource locker knows this port, for example "SerialPort-COM3" for
        /// port COM3.
        /// </summary>
        public string NameOfResource => $"{nameof(SerialPort)}-{ComPort}";

        /// <summary>
        /// Logs only real transitions, since setting the same value returns early.
        /// </summary>
        public eSerialMode SerialMode
        {
            get { return _serialMode; }
            set
            {
                if (value == _serialMode)
                    return;

                this.Logger.LogDebug($"SerialMode changed: {_serialMode}=>{value}");
                _serialMode = value;
            }
        }

        /// <summary>
        /// True when more than two seconds have passed since the last write. For example, a last
        /// write 2.5 s ago makes the next Write(msg) send wakeup bytes first, while one 1 s ago
        /// does not.
        /// </summary>
        protected virtual bool NeedsWakeup => DateTime.Now - _timeOfLastWrite > _detectorSleepTimeout;

        /// <summary>
        /// Does nothing beyond a log line when the port is already open. Otherwise it locks the
        /// resource, opens the port, starts the raiser thread and the reader, and then raises
        /// ConnectionStatusChanged.
        /// </summary>
        public void Connect()
        {
            if (!IsConnected)
            {
                _logger.LogDebug("Connecting to {0}", ComPort);
                if (string.IsNullOrEmpty(ComPort))
                    throw new NotSupportedException("ComPort cannot be null!");

                _port.PortName = ComPort;

                try
                {
                    // The lock is taken before opening and held for as long as the connection
                    // lasts. Disconnect releases it.
                    _resourceLock = IoC.Get<IResourceLocker>().Lock(this);
                    _port.Open();
                }
                catch (UnauthorizedAccessException e)
                {
                    // An access error, such as the port still being held elsewhere, gets one retry
                    // after 250 ms. If the retry throws, that exception propagates.
                    this.Logger.LogWarning($"Failed to open port: {e.Message} - waiting 250ms then retry");
                    Thread.Sleep(250);
                    _port.Open();
                }
                finally
                {
                    // Releases the lock whenever the port did not end up open, including when Lock
                    // or the retry threw.
                    if (!_port.IsOpen)
                    {
                        _resourceLock?.Dispose();
                        _resourceLock = null;
                    }
                }

                try
                {
                    // Fresh instances are needed because Disconnect cancelled the previous token.
                    _serialPortReaderTokenSource = new CancellationTokenSource();
                    _readerIsStopped = new AutoResetEvent(false);
                    StartEventRaiserThread();
                    StartSerialPortReader();
                }
                catch (Exception e)
                {
                    throw new Exception($"Failed to connect to GS01\"{ComPort}\":{e.Message}", e);
                }

                // Raised only once both workers are running.
                OnConnectionStatusChanged();
            }
            else
            {
                _logger.LogDebug("Allready connected to {0}", ComPort);
            }
        }

        private void StartEventRaiserThread()
        {
            // A dedicated thread, named for log output. It dispatches queued events one at a time,
            // so the handlers see data in the order it was received.
            _eventRaiserTask = new Thread(
                async () =>
                {
                    _logger.LogDebug($"{nameof(_eventRaiserTask)} starting");
                    try
                    {
                        while (!_serialPortReaderTokenSource.IsCancellationRequested)
                        {
                            // Waits for one queued item. When the token is cancelled this throws
                            // OperationCanceledException, and the filtered catch below turns that
                            // into a quiet return.
                            await _rxMessageQueueSemaphore.WaitAsync(_serialPortReaderTokenSource.Token);
                            EventArgs args;
                            if (_rxMessageQueue.TryDequeue(out args))
                            {
                                SerialPortDebug($"Dequeued {args}");
                                try
                                {
                                    // EventArgs of any other type are dequeued and dropped without
                                    // raising anything.
                                    switch (args)
                                    {
                                        case GS01EventArgs gs01EventArgs:
                                            OnMessageReceived(gs01EventArgs);
                                            break;

                                        case SerialTextReceivedEventArgs textReceivedEventArgs:
                                            TextReceived?.Invoke(this, textReceivedEventArgs);
                                            break;
                                    }

                                }
                                catch (Exception e)
                                {
                                    // A throwing handler is logged so that the loop keeps serving
                                    // later events.
                                    this._logger.Log(eLogLevel.Error, $"Exception when handling event {args}: {e}");
                                }
                            }
                            else
                            {
                                if (_serialPortReaderTokenSource.IsCancellationRequested)
                                {
                                    this._logger.LogDebug($"{nameof(_serialPortReaderTokenSource)} cancellation was requested");
                                }
                                else
                                {
                                    this._logger.LogWarning($"{nameof(_rxMessageQueue)}.{nameof(ConcurrentQueue<object>.TryDequeue)} returned false!");
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException) when (_serialPortReaderTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        this._logger.Log(eLogLevel.Error, $"Fatal exception {nameof(_eventRaiserTask)}: {e}");
                        throw;
                    }
                    finally
                    {
                        this._logger.LogDebug($"{nameof(_eventRaiserTask)} stopped");
                    }
                })
            { Name = nameof(_eventRaiserTask) };

            _eventRaiserTask.Start();
        }

        /// <summary>
        /// Builds the variable name from the prefix: prefix "TEST" reads TEST_GS01_COMPORT. If that
        /// is unset or empty, it falls back to the app.config port and returns null when that port
        /// is absent. A set variable naming a missing port instead throws NotSupportedException.
        /// </summary>
        public static string GetComport(string environmentPrefix)
        {
            var variableName = environmentPrefix + "_GS01_COMPORT";
            string portText = Environment.GetEnvironmentVariable(variableName);
            if (string.IsNullOrEmpty(portText))
            {
                Logger.RootLogger.LogInfo($"Looked for {variableName} in environment, but did not find it. Using {CommonSettings.Default.GS01ComPort} from app.config");
                if (!SerialPort.GetPortNames().Contains(CommonSettings.Default.GS01ComPort))
                {
                    string msg =
                                $"Com port '{CommonSettings.Default.GS01ComPort}' specified by app.config does not exist on this system. Available com ports are: {string.Join(",", SerialPort.GetPortNames())}";
                    Logger.RootLogger.LogWarning(msg);
                    return null;
                }
                return CommonSettings.Default.GS01ComPort;
            }
            else
            {
                if (!SerialPort.GetPortNames().Contains(portText))
                {
                    string msg =
                                $"Com port '{portText}' specified by environment variable '{variableName}' does not exist on this system. Available com ports are: {string.Join(",", SerialPort.GetPortNames())}";
                    Logger.RootLogger.LogWarning(msg);

                    throw new NotSupportedException(msg);
                }
            }
            Logger.RootLogger.LogInfo($"Using com port {portText} set environment '{variableName}'");
            return portText;
        }
        /// <summary>
        /// Non-null only while Connect holds the port's lock.
        /// </summary>
        private IResourceLock _resourceLock;

        /// <summary>
        /// Releases the lock first, even when already disconnected. The token is cancelled before
        /// Close, so the exception the closed stream raises in the reader arrives with cancellation
        /// already requested and ends the loop silently.
        /// </summary>
        public virtual void Disconnect()
        {
            _resourceLock?.Dispose();
            if (IsConnected)
            {
                _serialPortReaderTokenSource.Cancel();
                _port.Close();
                _resourceLock = null;
                // Waits up to one second for the reader continuation. If it doesn't arrive, it
                // only logs a warning and carries on.
                if (!_readerIsStopped.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    _logger.LogWarning("Reader is still running - waited for 1 second!!");
                }

                _logger.LogDebug("Disconnected");
                OnConnectionStatusChanged();

            }
            else
            {
                _logger.LogDebug("Allready disconnected...");
            }
        }

        /// <summary>
        /// Clears MessageReceived, MessageWritten, ConnectionStatusChanged and TextReceived before
        /// Disconnect, so no ConnectionStatusChanged is raised during teardown. ErrorOccured and
        /// ResetDetected keep their handlers.
        /// </summary>
        public void Dispose()
        {
            _logger.LogDebug("Disposing");
            MessageReceived = null;
            _subscribeCount = 0;
            MessageWritten = null;
            ConnectionStatusChanged = null;
            TextReceived = null;

            Disconnect();

            _port.Dispose();
            // Waits for the Disposed handler set up in the constructor.
            if (!_portDisposed.WaitOne(TimeSpan.FromSeconds(1)))
            {
                _logger.LogWarning("SerialPort still not disposed after waiting for 1 second!");
            }

            _logger.LogDebug("Disposed");
        }

        /// <summary>
        /// Rejects messages with no operation set. It encodes before writing anything, so an
        /// encoding failure leaves the wire untouched.
        /// </summary>
        public void Write(ServicePortMessage msg)
        {
            if (msg.Operation == eServicePortOperation.Unkown)
                throw new NotSupportedException("Operation must be set!");

            var bytes = ServicePortCodec.Encode(msg);

            if (NeedsWakeup)
            {
                // Three fixed wakeup bytes followed by a 100 ms pause go out before the message
                // whenever NeedsWakeup is true.
                var wakeupBytes = new byte[] { 0xf1, 0xf1, 0xf1 };
                this._logger.LogDebug($"WR: Wakeup bytes {wakeupBytes.AsHexString()}");
                Write(wakeupBytes, 0, wakeupBytes.Length);
                Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }

            this._logger.LogDebug($"WR: {msg} [{bytes.AsHexString()}]");
            Write(bytes, 0, bytes.Length);

            // Raised synchronously after the bytes were written. A failed write raises no event.
            OnMessageWritten(new GS01EventArgs(msg));
        }

        /// <summary>
        /// Every outgoing byte passes here, including wakeup bytes and text, and each write
        /// refreshes the wakeup clock. The timestamp is updated only after _port.Write returns.
        /// </summary>
        public virtual void Write(byte[] bytes, int offset, int count)
        {
            _port.Write(bytes, offset, count);
            _timeOfLastWrite = DateTime.Now;
        }


        /// <summary>
        /// Runs the reader on the thread pool. The continuation runs however the task ends: it logs
        /// a faulted end as an error and sets _readerIsStopped for Disconnect.
        /// </summary>
        private void StartSerialPortReader()
        {
            SerialPortDebug("StartSerialPortReader-starting readerTask");

            this._readerTask = Task.Run(async () => await SerialPortReaderAsync(this._serialPortReaderTokenSource.Token).ConfigureAwait(true)
                );

            this._readerTask.ContinueWith(readerTask =>
            {
                var extra = readerTask.Exception != null ? $" Exception was {readerTask.Exception}" : "";
                this.Logger.Log(readerTask.Status == TaskStatus.Faulted ? eLogLevel.Error : eLogLevel.Debug,
                    $"ReaderTask completed with state {readerTask.Status}{extra}");
                this._readerIsStopped.Set();
            });

            SerialPortDebug("StartSerialPortReader-completed");
        }

        /// <summary>
        /// Reads until cancellation or until the port closes. Each read copies exactly bytesRead
        /// bytes out of a new 1024-byte buffer, so a chunk of 7 bytes becomes a 7-element list.
        /// </summary>
        private async Task SerialPortReaderAsync(CancellationToken token)
        {
            int readerCount = 0;
            while (!token.IsCancellationRequested && _port.IsOpen)
            {
                readerCount++;
                var inputBuffer = new byte[1024];
                try
                {
                    SerialPortDebug($"SerialPortReaderAsync-{readerCount} - Waiting for incoming data");
                    int bytesRead = await _port.BaseStream.ReadAsync(inputBuffer, 0, inputBuffer.Length, token).ConfigureAwait(true);
                    SerialPortDebug($"SerialPortReaderAsync-{readerCount}- Got {bytesRead} bytes");

                    var bytes = new byte[bytesRead];
                    Buffer.BlockCopy(inputBuffer, 0, bytes, 0, bytesRead);

                    ProcessReceivedData(bytes.ToList());
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    //ignore exceptions when cancel has been requested
                    break;
                }
                catch (IOException e)
                {
                    // When the port name is gone from the system list, the error is replaced by
                    // ComPortRemovedException and the reader stops. Any other I/O error is
                    // reported and reading continues.
                    if (!SerialPort.GetPortNames().Contains(ComPort))
                    {
                        e = new ComPortRemovedException($"!!! ComPort {ComPort} was removed from the system !!!");
                    }
                    OnErrorOccured(new GS01ErrorEventArgs(e));
                    if (e is ComPortRemovedException)
                    {
                        break;
                    }
                }
                catch (TimeoutException)
                {
                    // no data within the read timeout: read on
                }
                catch (Exception e)
                {
                    // An exception of any other type, such as ProcessReceivedData's
                    // NotSupportedException for an unknown mode, is reported and ends the reader.
                    this.Logger.LogWarning("Fatal exception in SerialPort - terminating reader");
                    OnErrorOccured(new GS01ErrorEventArgs(e));
                    break;
                }
                finally
                {
                    SerialPortDebug($"SerialPortReaderAsync-{readerCount} - Completed");
                }
            }
        }

        /// <summary>
        /// Prefixes the managed thread id, so output from the reader, raiser, timer and caller
        /// threads can be told apart.
        /// </summary>
        private void SerialPortDebug(string logMessage)
        {
            if (SerialPortDebugEnabled)

                Logger.LogDebug($"t{Thread.CurrentThread.ManagedThreadId}:{logMessage}");

        }

        /// <summary>
        /// Shared entry point of the reader task and KickReader. A start byte anywhere in the chunk
        /// switches to binary mode unless a reset is awaited. The whole chunk is also queued as
        /// text for TextReceived, whatever the mode.
        /// </summary>
        protected void ProcessReceivedData(List<byte> bytes)
        {
            _processCounter++;
            SerialPortDebug($"ProcessReceivedData-{_processCounter}, bytes.Count={bytes.Count}. Processing");
            try
            {
                var bytesNow = bytes.ToArray();

                if (bytes.Contains(ServicePortMessage.StartByte) &&
                    SerialMode != eSerialMode.WaitForReset)
                    SerialMode = eSerialMode.BinaryServicePort;


                // Encoding.ASCII turns each byte above 0x7F into '?'.
                string receivedText = Encoding.ASCII.GetString(bytesNow);
                OnNewData(receivedText);

                switch (SerialMode)
                {
                    case eSerialMode.BinaryServicePort:
                        ReadServicePortData(bytesNow);
                        break;

                    case eSerialMode.BootLoader:
                        // While flashing, the chunk is only logged as text. Otherwise any 'R' in
                        // the chunk counts as a reset.
                        if (BootLoader?.BootLoaderState == eBootLoaderState.Flashing)
                        {
                            _logger.LogDebug($"{receivedText}");
                        }

                        else
                        {
                            _logger.LogDebug($"RX:Raw:{bytesNow.AsHexVerbose()} Txt:[{bytesNow.AsAsciiTextSafe()}]");
                            if (receivedText.Contains("R"))
                                OnResetDetected();
                        }
                        break;

                    case eSerialMode.TextOnly:
                        _logger.LogDebug($"RX:Raw:{bytesNow.AsHexVerbose()} Txt:[{bytesNow.AsAsciiTextSafe()}]");
                        ReadTextData(receivedText);

                        break;

                    case eSerialMode.Anything:
                    case eSerialMode.WaitForReset:
                        _logger.LogDebug($"RX:Raw:{bytesNow.AsHexVerbose()} Txt:[{bytesNow.AsAsciiTextSafe()}]");
                        // Example: in WaitForReset a chunk ending in "R" raises ResetDetected and
                        // switches to Anything. The chunk is then still offered to both the binary
                        // and the text parser, since the case was already chosen.
                        if (receivedText.EndsWith("R"))
                            OnResetDetected();

                        ReadServicePortData(bytesNow);
                        ReadTextData(receivedText);

                        break;

                    default:
                        // An unknown mode throws. From the reader task this lands in its general
                        // catch and stops reading, and from KickReader it reaches the caller.
                        throw new NotSupportedException(SerialMode.ToString());
                }
            }
            finally
            {
                SerialPortDebug($"ProcessReceivedData-{_processCounter} completed.");
            }
        }

        /// <summary>
        /// One-shot timer that reports a probable reset two seconds after a trailing 'R', unless a
        /// parsed message cancels it first. Its callback runs on a thread-pool thread.
        /// </summary>
        Timer _possibleResetTimer;
        private void StartResetTimer()
        {
            // Only one timer is ever pending, and each new trailing 'R' pushes the deadline two
            // seconds further out.
            CancelResetTimer();
            _possibleResetTimer = new Timer(_ =>
             {
                 // Drops the timer before raising, so a later StartResetTimer starts clean.
                 CancelResetTimer();
                 OnResetDetected();
             }, null, TimeSpan.FromSeconds(2), Timeout.InfiniteTimeSpan);
        }

        private void CancelResetTimer()
        {
            // Locks this to serialize against the timer callback, which calls this method from
            // another thread.
            lock (this)
            {
                _possibleResetTimer?.Dispose();
                _possibleResetTimer = null;
            }
        }

        /// <summary>
        /// Appends the chunk, then pulls out as many complete messages as the buffer holds. When no
        /// full message is available, the leftover bytes stay buffered for the next chunk.
        /// </summary>
        private void ReadServicePortData(byte[] bytesNow)
        {
            lock (_serialData)
                _serialData.AddRange(bytesNow);

            do
            {
                // ALWAYS LOCK WITH _serialData FIRST OR DEADLOCK MIGHT OCCCUR IF THE LOCK ORDER IS NOT DEFINED
                // ALSO NEVER LOCK LONGER AS THIS WILL POSSIBLY BLOCK _serialData FOR A LONG TIME
                ServicePortMessage message = null;
                lock (_serialData)
                {
                    try
                    {
                        message = Codec.Parse(_serialData);

                    }
                    catch (Exception e)
                    {
                        // A parse error discards every buffered byte, so a corrupt frame can't
                        // block later messages. Message stays null and the method returns below.
                        _logger.LogWarning($"Error parsing {_serialData} - discarding data. Error was {e}");
                        _serialData.Clear();
                    }
                }
                if (message == null)
                {
                    string lookingLikeText;
                    lock (_serialData)
                        lookingLikeText = Encoding.ASCII.GetString(_serialData.ToArray());

                    if (lookingLikeText.Contains("PANIC"))
                    {
                        SerialMode = eSerialMode.TextOnly;
                        this._logger.LogWarning(lookingLikeText);
                    }

                    // Looks at this chunk only. A binary-looking chunk that ends in 'R' may be a
                    // reset, so the timer is armed rather than a reset being reported at once.
                    if (bytesNow.AsAsciiText(false).EndsWith("R"))
                        StartResetTimer();

                    return; // Give the outer loop a chance to pull new data (from SerialMode transition to TextOnly?)
                }
                else
                {
                    // A complete message shows the device is running, so a pending reset guess is
                    // dropped.
                    CancelResetTimer();
                }


                this._logger.LogDebug($"RX: {message}");
                // A boot message is a certain reset. ResetDetected is raised synchronously here,
                // before the message itself is queued.
                if (Rev3Bootloader.IsBootMessage(message))
                    OnResetDetected(true);


                if (message.Attribute == ServicePortAttribute.BootComplete)
                {
                    // A boot completion while waiting for a reset counts as the reset. In any
                    // other mode it confirms binary mode.
                    if (SerialMode == eSerialMode.WaitForReset)
                        // We are finished in bootloader mode by a later write of AT+RESET (bus flood?)
                        OnResetDetected();
                    else
                        SerialMode = eSerialMode.BinaryServicePort;
                }

                RaiseOnMessageReceived(message);
            }
            while (SerialDataHasBytes);
        }

        /// <summary>
        /// Logs at info level only when certain. Bootloader mode keeps its mode. Every other mode
        /// goes to Anything, so that both the binary and the text parser run. The event always
        /// fires, on the caller's thread.
        /// </summary>
        private void OnResetDetected(bool certain = false)
        {
            if (certain)
                this._logger.LogInfo("Reset detected");

            switch (SerialMode)
            {
                case eSerialMode.BootLoader:
                    break;

                default:
                    if (!certain)
                        this._logger.LogDebug("Probable reset detected");
                    SerialMode = eSerialMode.Anything;
                    break;
            }

            ResetDetected?.Invoke(this, new EventArgs());
        }

        private bool SerialDataHasBytes
        {
            get
            {
                lock (_serialData)
                {
                    return _serialData.Any();
                }
            }
        }

        /// <summary>
        /// Drains the driver's input buffer synchronously on the caller's thread with
        /// SerialPort.Read and feeds each block through ProcessReceivedData. It stops when
        /// BytesToRead reaches zero or the port closes.
        /// </summary>
        internal void KickReader()
        {
            if (!_port.IsOpen)
            {
                Logger.LogInfo("KickReader called, but port is closed");
                return;
            }
            try
            {
                this.Logger.LogDebug($"KickReader: BytesToRead={_port.BytesToRead}, BytesToWrite={_port.BytesToWrite}");
                while (_port.IsOpen && _port.BytesToRead > 0)
                {
                    var inputBuffer = new byte[1024];
                    var count = _port.Read(inputBuffer, 0, inputBuffer.Length);
                    ProcessReceivedData(inputBuffer.Take(count).ToList());
                }
            }
            catch (InvalidOperationException) when (!_port.IsOpen)
            {
                //Happens when the port has been closed in the read loop
                //Ignore...
            }
        }

        /// <summary>
        /// Virtual so subclasses can intercept messages. Each message gets the next sequence
        /// number, and the semaphore is released once for the one item queued.
        /// </summary>
        protected virtual void RaiseOnMessageReceived(ServicePortMessage msg)
        {
            _messageCounter++;
            SerialPortDebug($"RaiseOnMessageReceived-{_processCounter}-{_messageCounter} - Enqueing message {_messageCounter}, {_rxMessageQueue.Count} allready in queue)");
            _rxMessageQueue.Enqueue(new GS01EventArgs(msg, _messageCounter));
            _rxMessageQueueSemaphore.Release(1);
        }

        public async Task WaitForOnMessageReceivedEventHandlersAsync(CancellationToken? cancellationToken)
        {
            await Task.Yield();
        }

        /// <summary>
        /// Runs on the event raiser thread. GetInvocationList takes a snapshot, so a handler added
        /// during dispatch first sees the next message.
        /// </summary>
        protected void OnMessageReceived(GS01EventArgs args)
        {
            try
            {
                SerialPortDebug($"OnMessageReceived-{_processCounter}-{_messageCounter} - raising ({SubscriberInfo})");

                //TO make sure that event handlers are called in the order they're registered, we're calling them synchronously
                //one by one, so that a failing handler does not keep the message from the others
                foreach (EventHandler<GS01EventArgs> handler in MessageReceived?.GetInvocationList() ?? new Delegate[0])
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning($"{nameof(this.MessageReceived)} handler {handler.Method.Name} failed: {e}");
                    }
                }

                SerialPortDebug($"OnMessageReceived-{_processCounter}-{_messageCounter} - completed ({SubscriberInfo})");

            }
            catch (Exception e)
            {

                // The outer catch covers failures outside the handlers themselves, such as
                // building the debug text.
                _logger.LogWarning($"{nameof(this.MessageReceived)}?.Invoke failed: {e}.\n\tSubscribers are {SubscriberInfo}");
            }



        }

        /// <summary>
        /// Example: "Subscribecount=2,InvokationList:2 items-[Foo.OnMsg,Bar.OnMsg]".
        /// </summary>
        string SubscriberInfo
        {
            get
            {
                string info = $"Subscribecount={_subscribeCount},";
                string invocationListInfo = $"InvokationList:{ActualSubscribers} items-";
                string arrInfo = @"[{0}]";
                string arrSep = @",";

                var arr = MessageReceived?.GetInvocationList().Select(m => $"{m.Target.GetType().Name}.{m.Method.Name}").ToList() ??
                          new List<string>();
                return info + invocationListInfo + string.Format(arrInfo, string.Join(arrSep, arr));
            }
        }


        /// <summary>
        /// Goes through the same queue as messages, so TextReceived keeps its order relative to
        /// MessageReceived.
        /// </summary>
        private void OnNewData(string newData)
        {
            _rxMessageQueue.Enqueue(new SerialTextReceivedEventArgs(newData));
            _rxMessageQueueSemaphore.Release(1);
        }

        protected void OnConnectionStatusChanged()
        {
            // Raised synchronously on the caller's thread, unlike the queued events.
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnMessageWritten(GS01EventArgs e)
        {
            MessageWritten?.Invoke(this, e);
        }

        /// <summary>
        /// SerialPort raises ErrorReceived on a thread of its own. The error type is wrapped into
        /// the common error event.
        /// </summary>
        public void PortOnErrorReceived(object o, SerialErrorReceivedEventArgs args)
        {
            OnErrorOccured(new GS01ErrorEventArgs(new Exception("SerialErrorReceived:" + args.EventType)));
        }

        /// <summary>
        /// Virtual. It logs a warning, then raises ErrorOccured synchronously on whichever thread
        /// reported the error.
        /// </summary>
        public virtual void OnErrorOccured(GS01ErrorEventArgs e)
        {
            _logger.LogWarning("Serial port error: {0}", e);
            ErrorOccured?.Invoke(this, e);
        }

        /// <summary>
        /// Leaving binary mode lets the text reply, or a reset it causes, be recognized. No wakeup
        /// bytes are sent, although the write still refreshes the wakeup clock.
        /// </summary>
        public void Write(string text)
        {
            if (SerialMode == eSerialMode.BinaryServicePort)
                SerialMode = eSerialMode.Anything;

            _logger.LogDebug("WR: {0}", text);
            var bytes = Encoding.ASCII.GetBytes(text);
            this.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Takes every line collected so far without blocking, each followed by a line break. It
        /// returns an empty string when nothing is pending. Taken lines are gone.
        /// </summary>
        public string ReadExistingSerialData()
        {
            var sb = new StringBuilder();
            string logText;
            while (_logData.TryTake(out logText))
                sb.AppendLine(logText);

            return sb.ToString();
        }

        /// <summary>
        /// Example: partial "ab" plus new "c\nde" gives "abc\nde". The newline is at 3, so "abc" is
        /// logged and "\nde" is kept as the partial line. The kept leading newline is later dropped
        /// as an empty line.
        /// </summary>
        private void ReadTextData(string newData)
        {
            string textCollected = _dataReceivedPartialLine + newData;

            int lastLineEnd = textCollected.LastIndexOf('\n');

            //Add everything up to the last newline
            if (lastLineEnd != -1)
            {
                LogNonEmptyLines(textCollected.Substring(0, lastLineEnd));
            }

            if (textCollected.Length > lastLineEnd)
                _dataReceivedPartialLine = lastLineEnd > 0 ? textCollected.Substring(lastLineEnd) : textCollected;


            if (_dataReceivedPartialLine.EndsWith("R"))
                OnResetDetected();


            // When the pending text holds a prompt, it is logged and queued as one unit and the
            // buffer is cleared. The queued string may still begin with the kept newline.
            if (ServicePortCliExtensions.GS01Prompts.Any(prompt => _dataReceivedPartialLine.Contains(prompt)))
            {
                //the last lastSegment contains a complete log line (with or without a newline after the prompt)
                //save it as the a line in the logger
                LogNonEmptyLines(_dataReceivedPartialLine);

                //Also add the already logged line to the prompt queue
                _serialPortData.Add(_dataReceivedPartialLine);

                _dataReceivedPartialLine = "";
            }
        }

        /// <summary>
        /// Example: "ok\r\n\r\nError 5" gives the lines "ok" and "Error 5". They are logged at
        /// Debug and Warn respectively and both added to _logData. The "Error" match is
        /// case-sensitive.
        /// </summary>
        private void LogNonEmptyLines(string rawString)
        {
            List<string> lines = rawString
                .Replace("\r", "")
                .Split('\n')
                .Where(l => !String.IsNullOrEmpty(l))
                .ToList();

            var rxRegex = new Regex(@"Error");

            foreach (string line in lines)
            {
                var level = rxRegex.IsMatch(line) ? eLogLevel.Warn : eLogLevel.Debug;
                var logText = ExtensionMethods.SafeStringFormat("{0} {1}", "RD:", line);
                _logger.Log(level, logText);
                _logData.Add(line);
            }
        }

        /// <summary>
        /// Reading NeedsWakeup here compares against the current time at each call.
        /// </summary>
        public override string ToString()
        {
            return
                    $"{nameof(this.IsConnected)}: {this.IsConnected}, {nameof(this.ComPort)}: {this.ComPort}, {nameof(this.SerialMode)}: {this.SerialMode}, {nameof(this.NeedsWakeup)}: {this.NeedsWakeup}";
        }
    }
}
