/*
 * TCP client that sends and receives GSAP messages, with a settable factory doing serialization
 * and framing. A write serializes the whole message and sends it in one stream write. A read first
 * fetches exactly the factory's header size and parses the header to learn the data size. It then
 * reads exactly the remaining bytes into one buffer of ReceiveBufferSize before handing them to
 * the factory. Factory must be assigned before any read or write.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.Gateway
{
    public class RealTcpClient : System.Net.Sockets.TcpClient, ITcpClient
    {
        public IGsapMessageFactory Factory { get; set; }

        public Task WriteAsync(IGsapMessage msg, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var data = Factory.Serialize(msg).ToArray();

            _log.LogDebug($"==>{data.AsHexString()}");
            return GetStream().WriteAsync(data, 0, data.Length, cancellationToken);
        }

        public async Task<IGsapMessage> ReadAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (!Connected)
            {
                throw new IOException("ReadAsync called - but we are not connected");
            }

            // One buffer holds the whole message, so header plus data must fit in
            // ReceiveBufferSize. This is checked after the header is parsed.
            var response = new byte[ReceiveBufferSize];
            // A zero-byte read throws inside ReadBytes. So a count below HeaderSize here can only
            // come from cancellation ending the read loop early.
            var bytesReceived = await ReadBytes(response, 0, Factory.HeaderSize, token);

            if (bytesReceived != Factory.HeaderSize)
            {
                throw new IOException($"Socket {this} closing - read returns 0!");
            }

            // The whole buffer is passed, including the zero-filled part beyond the header.
            var headerGsapMsg = Factory.CreateHeader(response.ToList());
            token.ThrowIfCancellationRequested();

            // Bytes still needed are the total message size minus what is already read. For
            // example, HeaderSize 8, DataSize 20 and 8 bytes received gives 20 more.
            var restOfBytesToRead = (int)(Factory.HeaderSize + headerGsapMsg.DataSize - bytesReceived);

            if (bytesReceived + restOfBytesToRead > ReceiveBufferSize)
            {
                throw new IOException($"RealTcpClient cannot read {restOfBytesToRead}. The buffersize is {ReceiveBufferSize}!");
            }

            // The second read is skipped for header-only messages.
            bytesReceived += restOfBytesToRead == 0 ? 0 : await ReadBytes(response, bytesReceived, restOfBytesToRead, token);

            var resList = response.Take(bytesReceived).ToList();

            _log.LogDebug($"<=={resList.AsHexString()}");

            if (bytesReceived < response.Length && response[bytesReceived] != 0)
            {
                _log.LogDebug($"Suspect another packet. Rest of bytes: {resList.Skip(bytesReceived).Take(response.Length - bytesReceived).AsHexString()}");
            }
            


            return Factory.Create(resList);
        }

        private readonly Logger _log = new Logger("TcpClient");
        private readonly object _lockObj = new object();

        /// <summary>
        /// Reads bytes from the tcp-client until the full count is read
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<int> ReadBytes(byte[] buffer, int offset, int count, CancellationToken token)
        {
            // This is an absolute index into buffer that starts at offset, so later reads land
            // after data that is already there.
            var bytesReceived = offset;
            var remainingBytes = (long)count;

            //this is essentially a blocked loop until the count is met, or the token is cancelled.
            //Hence, the tcpclient can be cancelled by the token.
            while (remainingBytes > 0 && !token.IsCancellationRequested)
            {
                token.ThrowIfCancellationRequested();

                var bytesIoReceived = await GetStream().ReadAsync(buffer, bytesReceived, (int)remainingBytes, token).ConfigureAwait(false);

                // A zero-byte read means the remote side closed the connection.
                if (bytesIoReceived == 0)
                {
                    throw new IOException($"Socket {this} closing - read returns 0!");
                }

                bytesReceived += bytesIoReceived;
                // For example, offset 8, count 20 and a first read of 12 bytes gives bytesReceived
                // 20 and remainingBytes 8.
                remainingBytes = count - (bytesReceived - offset);
            }

            //return the bytes received - but the adjusted offset
            return bytesReceived-offset;
        }
        
        /// <summary>
        /// Returns True if the TcpClient is Connected !
        /// </summary>
        public bool Poll()
        {
            // Waits up to 200,000 microseconds (0.2 s) and reports whether the socket can be
            // written to.
            return Client.Poll(200000, System.Net.Sockets.SelectMode.SelectWrite);
        }

        /// <summary>
        /// Explicit interface members that forward to the inherited TcpClient members.
        /// </summary>
        Task ITcpClient.ConnectAsync(string ip, int port)
        {
            return ConnectAsync(ip,port);
        }

        void ITcpClient.Close()
        {
            Close();
        }

        bool ITcpClient.Connected => Connected;
    }
}
