namespace common.Communication.Gateway
{
    using common.Properties;
    using DataFormat;
    using GSAP;
    using GSAP.PacketFormats.Common;
    using GSAP.PacketFormats.Yokogawa;
    using GSAP.PacketFormats.Yokogawa.SubFormats;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// IGateway extends the INotifyPropertyChanged. Since GSAP Connection is a vital part of the SW.
    /// It is necessary too monitor its status.
    /// </summary>
    public interface IGateway : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// A null token is allowed here, unlike WriteAndWaitForResponseAsync, whose doc requires a
        /// valid one.
        /// </summary>
        Task ConnectAsync(CancellationToken? cancellationToken = null);

        /// <summary>
        /// IsConnected is get-only; ConnectAsync is the way to change it through this interface.
        /// </summary>
        bool IsConnected { get; }

        string IpAddress { get; set; }

        /// <summary>
        /// IpAddress and NetworkId can be set, while GwType and Port are get-only.
        /// </summary>
        eGsap.eGatewayType GwType { get; }

        int Port { get; }

        ushort NetworkId { get; set; }

        bool IsJoined(IDevice dev);

        ObservableUICollection<IDevice> Devices { get; }

        /// <summary>
        /// Gets or sets the device list update period.
        /// Yokogawa has a MIN update period of 120s -->
        /// If you specify a lower period than 120s then the Yokogawa will alarm.
        /// The YOKOGAWA GW also auto download the DeviceList POST (i.e Read response) when something changes, however you will
        /// need this indication. ==> you might think that this request is redundant (i.e. Seems like YOKOGAWA GW is polling the devices
        /// as well)
        /// </summary>
        TimeSpan? DeviceListUpdatePeriod { get; set; }

        /// <summary>
        /// Sends the Request and waits for its response. The serialization from ushort and to ushort has to take the 0x10 data stuffing into account.
        /// This function takes care of that.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="messageToSend"></param>
        /// <param name="cancellationToken">MUST be a valid token!</param>
        /// <returns></returns>
        Task<TOut> WriteAndWaitForResponseAsync<TOut>(IDevice dev, IGsapMessage messageToSend = null, CancellationToken? cancellationToken = null) where TOut : class, IGsapMessage;

        /// <summary>
        /// Subscribe on a device in the network.
        /// <para>
        /// In order to control a localSubscription you need to dispose/close it BEFORE disposing the IGateway.
        /// </para>
        /// </summary>
        /// <param name="dev">Which device to subscribe to</param>
        /// <param name="action">A function that is to be called when the is an update. </param>
        /// <param name="cancellationToken">The cancellation token.</param> 
        /// <returns></returns>
        Task<ISubscription> SubscribeAsync([NotNull] IDevice dev, Action<IGIndicationBase> action, CancellationToken? cancellationToken = null);

        /// <summary>
        /// Unsubscribe the the specified device
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        void Unsubscribe([NotNull] IDevice dev, CancellationToken? cancellationToken = null);

 
        /// <summary>
        /// Used in tests only.
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="indication"></param>
        /// <returns></returns>
        Task PublishAsync([NotNull] IDevice dev, IGIndicationBase indication, CancellationToken? cancellationToken = null);

        /// <summary>
        /// Returns a List, a separate type from the Devices collection, and takes no cancellation
        /// token.
        /// </summary>
        Task<List<IDevice>> GetDeviceListAsync();
        
        /// <summary>
        /// HasSubscription answers for one device, like IsJoined.
        /// </summary>
        bool HasSubscription(IDevice device);

        /// <summary>
        /// The token is required here, while most other methods take an optional one.
        /// </summary>
        Task RenewLeaseAsync(IDevice device, eGsap.EnumGLeaseRequest.LeaseType type, CancellationToken token);
    }

    /// <summary>
    /// Carries only the gateway type, the same eGatewayType that IGateway.GwType reports, so it can
    /// be read without an IGateway instance.
    /// </summary>
    public interface IGatewayMetadata
    {
        /// <summary>
        /// Gets the type of the gateway.
        /// </summary>
        /// <value>
        /// The type of the gateway.
        /// </value>
        eGsap.eGatewayType GatewayType { get; }
    }

    /// <summary>
    /// All readings are get-only floats with no timestamp, so the age limit on AbsolutePressure has
    /// to be tracked by the caller.
    /// </summary>
    public interface IPressureTransmitter
    {
        /// <summary>
        /// The Conversional factor
        /// </summary>
        float Factor { get; }

        /// <summary>
        /// Gets the pressure drop across the Orifice plate.
        /// </summary>
        /// <value>
        /// The pressure differential.
        /// </value>
        float DifferentialPressure { get; }

        /// <summary>
        /// After measuring this PV is valid in 180 seconds.
        /// </summary>
        float AbsolutePressure { get; }

        /// <summary>
        /// Gets the capsule temperature used to adjust the Absolute pressure sensor.
        /// </summary>
        /// <value>
        /// The temperature.
        /// </value>
        float CapsuleTemperature { get; }
    }
}
