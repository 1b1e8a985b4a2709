using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.Gateway;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Interfaces;
using common.Communication.Profisafe.Message;
using common.Communication.Profisafe.PS_Drivers;
using common.Properties;
using common.Utilities;

namespace common.Communication.Profisafe.Auxiliary
{
    /// <summary>
    /// Used for testing where we are simulating the communication instaed of running on hardware
    /// </summary>
    public class BlackChannel : IPsChannel
    {

        /// <summary>
        /// These two in-memory queues stand in for the link. Host messages go into _downlinkBuffer
        /// and their reply is taken from _uplinkBuffer; all other messages go the opposite way.
        /// </summary>
        private readonly ConcurrentQueue<IProfisafeMessage> _uplinkBuffer = new ConcurrentQueue<IProfisafeMessage>();
        private readonly ConcurrentQueue<IProfisafeMessage> _downlinkBuffer = new ConcurrentQueue<IProfisafeMessage>();

        /// <summary>
        /// This returns the live queue, so anything a caller dequeues here is no longer available
        /// to a waiting receive.
        /// </summary>
        public ConcurrentQueue<IProfisafeMessage> Uplink
        {
            get
            {
                _log.LogDebug($"Uplinkbuffer is now: {_uplinkBuffer.ToList().SelectMany(ps => ps.ToString())}");
                return _uplinkBuffer;
            }
        }

        private Logger _log = new Logger(nameof(BlackChannel)) { LogLevel = eLogLevel.None };

        public int DataValueRepeatCounter { get; set; }

        /// <summary>
        /// The channel starts disconnected unless told otherwise. Only ConnectAsync, Stop and
        /// Dispose change IsConnected afterwards.
        /// </summary>
        public BlackChannel(bool isConnected = false)
        {
            IsConnected = isConnected;
        }

        public Task ConnectAsync(IGateway gateway, IDevice device, CancellationToken ct)
        {
            // Leftover messages are cleared first so that a reply from an earlier exchange is not
            // returned for a new request.
            ClearBuffers();
            IsConnected = true;
            return Task.FromResult(true);
        }

        public void ClearBuffers()
        {
            while (_downlinkBuffer.TryDequeue(out IProfisafeMessage message)) _log.LogDebug($"Clearing message from _downlinkBuffer: {message}");
            while (_uplinkBuffer.TryDequeue(out IProfisafeMessage message)) _log.LogDebug($"Clearing message from _uplinkBuffer: {message}");
        }

        public bool IsConnected { get; private set; }


        /// <summary>
        /// Sends a message, and waits for a response. Uses the cancellation token to ensure the operation times out
        /// The BlackChannel has 2 buffers. One for messages that are sent in the uplink "/DCS/Manager" to "Devices"
        /// and the other in the downlink "Devices" to "DCS/Manager"
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<IProfisafeMessage> SendAndWaitForResponseAsync(IProfisafeMessage msg, CancellationToken ct)
        {
            try
            {
                // A host message waits for its reply on the uplink; any other message waits on the
                // downlink.
                if (msg is IProfisafeMessageHost)
                {
                    _log.LogDebug($"=> Send: {msg}");
                    _downlinkBuffer.Enqueue(msg);
                    return await UplinkReceiveAsync(ct).ConfigureAwait(false);
                }
                _log.LogDebug($"=> Send: {msg}");
                _uplinkBuffer.Enqueue(msg);
                return await DownlinkReceiveAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Callers see a cancelled wait as a timeout, not as a cancellation.
                throw new TimeoutException($"Timeout when trying to send msg: {msg}");
            }
        }

        public void UpdateAndSend(byte[] message)
        {
            throw new NotImplementedException();
        }

        public void RepeatLatest(CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            ClearBuffers();
            IsConnected = false;
        }

        public Task<IProfisafeMessage> ReceiveAsync(CancellationToken ct)
        {
            throw new NotImplementedException("BlackChannel needs to use the generic typed version of receive");
        }

        public Task EnsureDataValueTypeAsync(IPar.eGasValueFormat requestedGasValueFormat)
        {
            // A repeated request for the current format counts a repeat. Switching formats does
            // not reset the counter.
            if (dataValueFormat == requestedGasValueFormat)
            {
                DataValueRepeatCounter++;
            }
            dataValueFormat = requestedGasValueFormat;

            return Task.FromResult(0);
        }

        public IPar.eGasValueFormat dataValueFormat { get; private set; }

        public bool Send(byte[] bytes, bool isDevice = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asynchronousely tries to receive a message in the UplinkBuffer/DCS side
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private Task<IProfisafeMessage> UplinkReceiveAsync(CancellationToken ct)
        {
            return Task.Run(() =>
                {
                    IProfisafeMessage msg;
                    // The queue is polled every 100 ms on a pool thread, so cancellation is
                    // noticed up to 100 ms late.
                    while (!_uplinkBuffer.TryDequeue(out msg))
                    {
                        ct.ThrowIfCancellationRequested();
                        Thread.Sleep(100);
                    }
                    _log.LogDebug($"<= Receive: {msg}");
                    return msg;
                }
                , ct);
        }

        /// <summary>
        /// Asynchronousely tries to receive a message in the DownlinkBuffer/Device side
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task<IProfisafeMessage> DownlinkReceiveAsync(CancellationToken ct)
        {
            // This fails at once if the token is already cancelled, before any polling starts.
            ct.ThrowIfCancellationRequested();
            return await Task.Run(() =>
                {
                    IProfisafeMessage msg;
                    while (!_downlinkBuffer.TryDequeue(out msg))
                    {
                        ct.ThrowIfCancellationRequested();
                        Thread.Sleep(100);
                    }
                    _log.LogDebug($"=> Receive: {msg}");
                    return msg;
                }
                , ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Allows to specify what type of message you want to generically listen, where
        /// the type checking will decide whtehter you want the message to come from the "uplink",
        /// or the "downlink"
        /// </summary>
        /// <typeparam name="TOut"></typeparam>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<TOut> ReceiveAsync<TOut>(CancellationToken ct)
            where TOut : IProfisafeMessage
        {
            // Only the exact type IProfisafeMessageHost reads the downlink; any other TOut,
            // including concrete host types, reads the uplink. The cast throws if the dequeued
            // message is not a TOut.
            return typeof(TOut) == typeof(IProfisafeMessageHost)
                ? (TOut)await DownlinkReceiveAsync(ct).ConfigureAwait(false)
                : (TOut)await UplinkReceiveAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The arguments are ignored and the lease is always reported as OK. IsConnected is not
        /// changed here.
        /// </summary>
        public CommunicationState Connect(string ipAddress = null, string deviceTag = null, int interval = 20000)
        {
            return new CommunicationState { CSLeaseOK = true };
        }

        /// <summary>
        /// Unlike Stop, this leaves queued messages in the buffers.
        /// </summary>
        public void Dispose()
        {
            IsConnected = false;
        }
    }
}
