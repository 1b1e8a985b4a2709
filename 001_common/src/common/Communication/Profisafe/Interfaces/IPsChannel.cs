namespace common.Communication.Profisafe.Interfaces
{
    using DataFormat;
    using Gateway;
    using GSAP.PacketFormats.Common;
    using Message;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IPsChannel : IDisposable
    {
        /// <summary>
        /// Runs over an existing IGateway for one device; the token is required here.
        /// </summary>
        Task ConnectAsync(IGateway gateway, IDevice device, CancellationToken ct);

        bool IsConnected { get; }
       
        // HOST: 發送數據 並回旋等待。
        Task<IProfisafeMessage> SendAndWaitForResponseAsync(IProfisafeMessage msg, CancellationToken ct);

        // HOST：S_ms2Md
        void UpdateAndSend(byte[] message);

        // HOST: S_repeat
        void RepeatLatest(CancellationToken token);

        /// <summary>
        /// Stop is separate from Dispose; UpdateAndSend and RepeatLatest return nothing, so no
        /// reply is awaited from them.
        /// </summary>
        void Stop();

        // DEVICE : Receive Gateway indication and interpret and create correct response and send it. S_device_update
        Task<IProfisafeMessage>  ReceiveAsync(CancellationToken ct);

        /// <summary>
        /// Ensure that the GSAP layer can provide data in correct format
        /// </summary>
        Task EnsureDataValueTypeAsync(IPar.eGasValueFormat requestedGasValueFormat);
    }
}
