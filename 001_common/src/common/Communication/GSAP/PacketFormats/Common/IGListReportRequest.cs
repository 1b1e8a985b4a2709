namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// A request for the gateway's list of devices.
    /// </summary>
    public interface IGListReportRequest : IGsapMessage
    {
    }
}
