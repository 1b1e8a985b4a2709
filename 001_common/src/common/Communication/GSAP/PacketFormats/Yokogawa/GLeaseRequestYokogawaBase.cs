/*
 * Abstract base for lease requests. It holds the lease fields shared by every lease type and
 * serializes them after the message header: lease id, operation and duration through AddRangeN,
 * then the lease type and protocol type as single bytes. Subclasses supply the type-specific
 * NetworkParameters and LeaseParameters and append their bytes.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public abstract class GLeaseRequestYokogawaBase : GsapMessageYokogawa,
                                                      IGLeaseRequest
    {
        public override eGsap.ServiceType ServiceType { get { return eGsap.ServiceType.LeaseRequest; } }


        /// <summary>
        /// Set and Get Lease Type
        /// </summary>
        public abstract eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; set; }
        public uint LeaseId { get; set; }
        public uint Leaseoperation { get; set; }
        public uint LeaseDuration { get; set; }
        public byte ProtocolType { get; set; }

        public abstract SubFormats.IGLeaseNetworkAddressParameters NetworkParameters { get; set; }
        public abstract SubFormats.IGLeaseParameters LeaseParameters { get; set; }

        public override List<byte> AsBytes()
        {
            var s = base.AsBytes();
            s.AddRangeN(LeaseId);
            s.AddRangeN(Leaseoperation);
            s.AddRangeN(LeaseDuration);
            // The enum is cast to byte, so it occupies exactly one byte on the wire.
            s.Add((byte) LeaseType);
            s.Add(ProtocolType);
            return s;
        }



        private IDevice _device;
        /// <summary>
        /// Set and Get Device
        /// </summary>
        public IDevice Device
        {
            get { return _device; }
            set
            {
                _device = value;
               // NetworkParameters must already be non-null when Device is set. Assigning a null
               // device throws as soon as NetworkAddress is read.
               NetworkParameters.Address = _device.NetworkAddress;
            }
        }



        private eLeaseOperation _leaseOp;

        /// <summary>
        /// Set and Get lease operation
        /// </summary>
        public eLeaseOperation LeaseOp
        {
            get { return _leaseOp; }
            set
            {
                _leaseOp = value; 
                // The enum is mirrored into the uint that AsBytes writes. Setting Leaseoperation
                // directly does not update LeaseOp.
                Leaseoperation = (uint) value;
            }
        }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }
    }
}
