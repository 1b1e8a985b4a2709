namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using Common;

    /// <summary>
    ///     Device list report request. WARNING: Has to be sent via GS not directly to the GW.
    /// </summary>
    [System.Serializable]
    internal class GListReportRequestNivis : GsapMessageNivis, IGListReportRequest
    {
        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.DeviceListRequest;
        
        /// <inheritdoc />
        public override uint DataSize { get; set; }
    }
}
