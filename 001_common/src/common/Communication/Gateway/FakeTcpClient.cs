/*
 * Wraps a real TCP client and forwards connect, close, write and read to it, except that the first
 * read request for object 4, attribute 1 is not sent and is instead answered on the next read with
 * a locally built response carrying a session-lease-expired status. Connected only reflects this
 * wrapper's own connect and close calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Yokogawa;
using common.Utilities;

namespace common.Communication.Gateway
{
    public class FakeTcpClient : ITcpClient
    {
        private readonly Logger _log = new Logger("FakeTcpClient");
        private readonly ITcpClient _realTcpClient = new RealTcpClient();

        /// <summary>
        /// Set on the first matching request and never cleared, so the fake response is produced
        /// only once per instance.
        /// </summary>
        private GClientServerResponseYokogawa _readInvalidLease;
        /// <summary>
        /// Tells the next ReadAsync to return the stored response instead of reading from the
        /// network; cleared after one use.
        /// </summary>
        private bool _readInvalidLeaseShallBeUsed;

        public IGsapMessageFactory Factory { get; set; }

        public async Task ConnectAsync(string ip, int port)
        {
            await _realTcpClient.ConnectAsync(ip, port);
            // The inner client always gets a Yokogawa factory here; this wrapper's Factory
            // property is not passed on.
            _realTcpClient.Factory = new GsapMessageFactoryYokogawa();
            Connected = true;
        }

        public void Close()
        {
            _realTcpClient.Close();
            Connected = false;
        }

        public bool Connected { get; private set; }


        public async Task WriteAsync(IGsapMessage msg, CancellationToken cancellationToken)
        {
            var request = msg as GClientServerReadRequestYokogawa;

            // Send a ciient server response to make GSAP Client think there is an invalid lease.         
            if (request != null && request.ObjectId == 4 && request.AttributeId == 1 /*Session Lease Time*/ && _readInvalidLease == null)
            {
                // Copies the request's transaction and session ids so the response matches the
                // pending request, then serializes it and parses it back before setting the error
                // status.
                _readInvalidLease = new GClientServerResponseYokogawa() { TransactionId = msg.TransactionId, SessionId = msg.SessionId };
                var responseBytes = _readInvalidLease.AsBytes();

                _readInvalidLease = new GClientServerResponseYokogawa(responseBytes){Status = GA3SystemError.SessionLeaseTimeExpiration};
                _log.LogDebug($"WriteMsg Mock - Test Invalid Lease: {msg}");
                _readInvalidLeaseShallBeUsed = true;
                // Returns without sending, so the gateway never receives this request.
                return;
            }
    
            await _realTcpClient.WriteAsync(msg, cancellationToken);
        }

        public async Task<IGsapMessage> ReadAsync(CancellationToken token)
        {
            // Every read waits 200 ms first; cancelling the token ends the wait with an exception.
            await Task.Delay(200, token);
            if (_readInvalidLeaseShallBeUsed)
            {
                _readInvalidLeaseShallBeUsed = false;
                return await Task.FromResult(_readInvalidLease);
            }
            return await _realTcpClient.ReadAsync(token);
        }

        public bool Poll()
        {
            // Always reports the connection as alive, whatever the real client's state.
            return true;
        }
    }
}
