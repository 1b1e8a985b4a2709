/*
 * Value holders for health and topology reports. They cover neighbor link statistics, a neighbor
 * list, and request and confirm messages that each fix a service type over the shared Nivis
 * message base. None of these classes reads or writes bytes here, and only the neighbor-health
 * request computes its own data size.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis.NotInUse
{
    public class NeighborHealthNivis
    {
        public Address128 NetworkAddress { get; set; }
        public byte LinkStatus { get; set; }
        public uint DpdUsTransmitted { get; set; }
        public uint DpdUsReceived { get; set; }
        public uint DpdUsFailedTransmission { get; set; }
        public uint DpdUsFailedReception { get; set; }
        public short SignalStrength { get; set; }
        public byte SignalQuality { get; set; }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }

        public string GetSignalQuality()
        {
            // Maps the byte into four bands: 0–62 Poor, 63–126 Fair, 127–190 Good, 191–255
            // Excellent; e.g. 150 gives Good. A byte never exceeds 255, so the empty-string return
            // is never reached.
            if (SignalQuality < 63)
                return "Poor";
            if (SignalQuality < 127)
                return "Fair";
            if (SignalQuality < 191)
                return "Good";
            if (SignalQuality <= 255)
                return "Excellent";

            return "";
        }
    }

    public class NeighborHealthListNivis
    {
        private List<NeighborHealthNivis> _neighbors = new List<NeighborHealthNivis>();

        public override string ToString()
        {
            // Appends each neighbor's property dump followed by a newline, so an empty list yields
            // an empty string.
            var x = "";
            foreach (var neighbor in _neighbors)
            {
                x += neighbor.ToString();
                x += Environment.NewLine;
            }
            return x;
        }

        /// <summary>
        /// Set on its own and not derived from Neighbors.Count.
        /// </summary>
        [DataSize]
        public ushort NumberOfNeighbors { get; set; }

        public List<NeighborHealthNivis> Neighbors
        {
            // Recreates the list if null was assigned, so the getter never returns null.
            get { return _neighbors ?? (_neighbors = new List<NeighborHealthNivis>()); }
            set { _neighbors = value; }
        }
    }


    #region GSAP Message Types

    [Serializable]
    public class GDeviceHealthReportConfirm : GsapMessageNivis
    {
        public override eGsap.ServiceType ServiceType
        {
            get
            {
                return eGsap.ServiceType.DeviceHealthResponse;
            }
        }

        public override uint DataSize { get; set; }
        public byte Status { get; set; }
        public int SessionPeriod { get; set; }
        public uint DataCrc { get; set; }
    }

    [Serializable]
    public class GDeviceHealthReportRequest : GsapMessageNivis
    {
        public override eGsap.ServiceType ServiceType
        {
            get
            {
                return eGsap.ServiceType.DeviceHealthRequest;
            }
        }

        public override uint DataSize { get; set; }

        public Address128List AddressList { get; set; }

        public uint DataCRC { get; set; }
    }

    [Serializable]
    public class GNeighborHealthReportConfirmNivis : GsapMessageNivis
    {
        public override eGsap.ServiceType ServiceType
        {
            get
            {
                return eGsap.ServiceType.NeighborHealthResponse;
            }
        }

        public override uint DataSize { get; set; }
        public byte Status { get; set; }

        public NeighborHealthListNivis NeighborHealthList { get; set; }
        public uint DataCrc { get; set; }
    }

    [Serializable]
    public class GNeighborHealthReportRequest : GsapMessageNivis
    {
        // The data size of this request is constant

        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.NeighborHealthRequest; } }

        private const uint NeighborHealth = 20;

        /// <summary>
        /// Always reports 20 and discards any assigned value.
        /// </summary>
        public override uint DataSize { get { return NeighborHealth; } set { } }

        public Address128 NetworkAddress { get; set; }
        public uint DataCRC { get; set; }
    }

    [Serializable]
    public class GTopologyReportConfirm : GsapMessageNivis
    {
        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.TopologyReportResponse; } }

        public override uint DataSize { get; set; }
        public byte Status { get; set; }
        public Topology Topology { get; set; }
        public uint DataCrc { get; set; }
    }

    [Serializable]
    public class GTopologyReportRequest : GsapMessageNivis
    {
        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.TopologyReportRequest; } }
        public override uint DataSize { get; set; }
    }
    #endregion
}
