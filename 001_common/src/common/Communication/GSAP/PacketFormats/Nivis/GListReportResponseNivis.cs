/*
 * Parses a device list report. After the header comes a status byte; on status 0 a 16-bit device
 * count follows, then that many device records. Any other status throws CommunicationException
 * with the message in hex, so no object is returned.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    /// <summary>
    /// Device list report response. WARNING: Has to be sent via GS not directly to the GW.
    /// </summary>
    [System.Serializable]
    public class GListReportResponseNivis : GsapMessageNivis, IGListReportResponse
    {
        /// <inheritdoc />
        public List<IDevice> DeviceList { get; set; } = new List<IDevice>();

        public GListReportResponseNivis(List<byte> bytes)
            : base(bytes)
        {
            int pos = HeaderSize;
            Status = bytes[pos++];
            if (Status == 0)
            {
                // Each Device constructor reads from pos and advances it, so the records are
                // parsed back to back. A count of 0 leaves DeviceList empty.
                NumberOfDevices = bytes.AsUint16(ref pos, true);
                for (int d = 0; d < NumberOfDevices; d++)
                {
                    DeviceList.Add(new Device(bytes, ref pos));
                }
            }
            else
            {
                throw new CommunicationException($"List report returns with failure. Bytes: {bytes.AsHexString()}");
            }
        }

        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.DeviceListResponse;

        /// <inheritdoc />
        public sealed override uint DataSize { get; set; }

        /// <inheritdoc />
        public byte Status { get; set; }

        /// <inheritdoc />
        public ushort NumberOfDevices { get; set; }
    }
}
