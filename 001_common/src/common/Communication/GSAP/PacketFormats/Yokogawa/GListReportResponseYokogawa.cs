/*
 * Parses a device list response. It reads a status byte after the header and throws
 * CommunicationException on any status other than SUCCESS. It then reads DeviceYokogawa records
 * back to back until the read position reaches the end of the payload. The loop bound depends on
 * DataSize already holding the payload length when the base constructor returns.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    /// <summary>
    /// This Packet can contain several of the same objects
    /// </summary>
    [Serializable]
    public class GListReportResponseYokogawa : GsapMessageYokogawa, IGListReportResponse
    {
        public override eGsap.ServiceType ServiceType {
            get { return eGsap.ServiceType.DeviceListResponse; }
        }

        public GListReportResponseYokogawa()
        {
        }


        public GListReportResponseYokogawa(List<byte> bytes) : base(bytes)
        {
            int p = HeaderSize;
            // The status byte is counted inside DataSize. With DataSize 1, the position after the
            // status is 15, which equals 1 + 14, so the list stays empty.
            Status = bytes[p++];
            if (Status != (byte)eGsap.eResponseStatusCode.SUCCESS)
                throw new CommunicationException(string.Format("List Report response status is {0}. Bytes: {1}",
                                                               Status, bytes));
            while (p < (DataSize + GsapMessageYokogawa.HeaderSize))
            {
                // Each DeviceYokogawa constructor reads one record and moves p past it by
                // reference.
                var d = new DeviceYokogawa(bytes, ref p);
                DeviceList.Add(d);
            }
        }

        /// <summary>
        /// Size of data excluding wtd & device list
        /// </summary>
        [DataSize]
        public sealed override uint DataSize { get; set; }

        public byte Status { get; set; }
        private List<IDevice> _deviceList;

        /// <summary>
        /// Set and Get Device list
        /// </summary>
        public List<IDevice> DeviceList
        {
            // The list is created lazily, so reading DeviceList returns an empty list rather than
            // null, even after null has been assigned.
            get { return _deviceList ?? (_deviceList = new List<IDevice>()); }
            set { _deviceList = value; }
        }
    }
}
