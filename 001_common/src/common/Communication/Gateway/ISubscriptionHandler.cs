namespace common.Communication.Gateway
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using DataFormat;
    using GSAP.PacketFormats.Common;
    using common.Communication.ISA100.Generic;

    /// <summary>
    /// The wait methods take a required token, since WaitForSpecificTypeAsync keeps polling until a
    /// matching packet arrives; SubscribeAsync alone accepts a null token. WaitForSpecificTypeAsync
    /// assumes one data type per publication and takes the attribute without its index. Both Stop
    /// and Dispose are offered.
    /// </summary>
    public interface ISubscriptionHandler : IDisposable
    {
        /// <summary>
        /// Waits for new update from the device
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        Task<IGIndicationBase> WaitForUpdateAsync(CancellationToken token);


        /// <summary>
        /// Gets a IGasDataFormat Collection based on the <see cref="PublishPacketStructure"/> sent by GW.
        /// Previously you where only able to support homogeneous collections, including:
        /// <para>
        /// - all PV (integer, float, all scalings)
        /// </para>
        /// <para>
        /// In ver 1.2.0.0 we expanded to HETEROGENOUS collections, which can contain any of the implemented objects.
        /// </para>
        /// </summary>
        Task<ZalleNoDataFormatCollection> WaitForUpdateDecodedAsync(CancellationToken token);
       
        /// <summary>
        /// Subscribe using the specified packetstructure then the gw will send update based on the parameters sepcified in <see cref="PublishPacketStructure"/>.
        /// 1. Trigger --> Timeout or if Value Changes in Pressure Transmitter/or all PVs in all modules/
        /// </summary>
        /// <param name="packetStructure"></param>
        /// <param name="token">The cancellation token</param>
        Task SubscribeAsync(PublishPacketStructure packetStructure, CancellationToken? token = null);

        /// <summary>
        /// <para>
        /// Waits for specific type of message.
        /// </para>
        /// <para>
        /// This assume that only 1 type of data is sent via the publication
        /// </para>
        /// <para>
        /// This is a polling method since it can happen that you will need to wait for a while since CrZs could be sent at the same time or CrZ is to be prioritized
        /// etc, etc. Therefore this is a polling function that loops till new CrZ packet is available and using a deltatime can ensure it is not old.
        /// TimeGuard value = 300ms
		/// </para>		
        /// </summary>
        /// <param name="objectId">The type of object you wish to look for</param>
        /// <param name="attr">The attribute with no index</param>
        /// <param name="token">The token.</param>
        /// <returns>The data of the requested type</returns>
        Task<IZalleNoDataFormat> WaitForSpecificTypeAsync(eIsaZalleNoObjectIds objectId, ushort attr, CancellationToken token);

        /// <summary>
        /// The TagName for the subscriptions instance
        /// </summary>
        string TagName { get;}

        /// <summary>
        /// Stops the subscription handler.
        /// </summary>
        void Stop();

        /// <summary>
        /// Flags if there are any subscriptions.
        /// </summary>
        bool HasSubscription { get; }
 
        /// <summary>
        /// Instantiate this if you are subscribeing to more than 1 update type.
        /// <para>
        /// That is, if you are subscribing to the dispersion objects and the gas3 dvo
        /// </para>
        /// <para>
        /// ProcessInformation.HISTORICAL means the GW has published the most recent PValue without any latency (Max 900ms old).
        /// You achieve this by subscribing to the modules (co, methane, gas3 before containment pipe) instead of the pressure transmitter.
        /// Example if you combine the pressure transmitter and the methane module (both of which have 3s update rates) you need to call the Pvs Timestamps 
        /// and calc an extrapolated PValue.
        /// </para>
        /// The decoded information is stored here
        /// </summary>
        ZalleNoDataFormatCollection DecodedPacket { get; }

        /// <summary>
        /// Gets or sets the publish packet structure.
        /// </summary>
        /// <value>
        /// The publish packet structure.
        /// </value>
        PublishPacketStructure PublishPacketStructure { get; set; }

        /// <summary>
        /// PublishMsg and PublishPacketStructure can be set from outside, while DecodedPacket,
        /// TagName and HasSubscription are get-only, so the decoded collection cannot be assigned
        /// through this interface. WaitForUpdateAsync yields a raw indication and
        /// WaitForUpdateDecodedAsync the decoded collection, which per its doc may hold different
        /// object types in one packet.
        /// </summary>
        IGIndicationBase PublishMsg { get; set; }
    }
}
