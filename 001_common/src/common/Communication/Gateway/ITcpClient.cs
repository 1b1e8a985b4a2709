/*
 * Transport contract for GSAP messages; the settable Factory is the type that converts messages to
 * and from byte lists.
 */
namespace common.Communication.Gateway
{
    using GSAP.MessageFactories;
    using GSAP.PacketFormats.Common;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ITcpClient
    {
        IGsapMessageFactory Factory { get; set; }

        Task ConnectAsync(string ip, int port);

        void Close();

        bool Connected { get; }

        Task WriteAsync(IGsapMessage msg, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a whole IGsapMessage, so implementations split and decode the byte stream
        /// themselves.
        /// </summary>
        Task<IGsapMessage> ReadAsync(CancellationToken token);

        bool Poll();
    }
}
