/*
 * Response carrying a status byte and the reported list of devices.
 */
namespace common.Communication.GSAP.PacketFormats.Common
{
    using System.Collections.Generic;

    public interface IGListReportResponse : IGsapMessage
    {
        byte Status { get; set; }

        List<IDevice> DeviceList { get; set; }
    }
}
