/*
 * Builds a lease request. The default constructor fills fixed lease parameters and a single
 * network address entry, and the generic constructor copies the lease id, duration, type,
 * protocol, device and operation on top. Setting Device writes the device's address into the
 * address list. Setting LeaseOp to Delete forces the duration to 0. AsBytes appends these fields
 * after the common header and header CRC, and the address list and parameters are serialized by
 * their own AsBytes.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    [Serializable]
    public class GLeaseRequestNivis : GsapMessageNivis, IGLeaseRequest
    {
        private const short DeviceCSObjId = 3;
        private const short GwCSObjId = 2;
        public const byte NetworkAddressListSizeConst = 1;
        private IDevice _device;
        private eLeaseOperation _leaseOp;

        /// <inheritdoc />
        public override uint DataSize { get; set; } = 49;

        public GLeaseRequestNivis()
        {
            // Replaces the base class default of 3.
            Version = 5;
            ProtocolType = 0;
            GsLeaseParametersNivis = new GsLeaseParametersNivis()
            {
                connectionInfoSize = 0,
                PeriodicOrCommittedBurst = -4,
                ExcessBurst = -1,
                Phase = 0,
                stalelimit = 0,
                TransferMode = 0,
                UpdatePolicy = 0
            };
            // The list must exist before Device is assigned, because the Device setter writes the
            // address into it.
            NetworkAddressList = new NetworkAddressList {RemotePort = GwCSObjId, remoteObjectId = DeviceCSObjId, LocalObjectId = GwCSObjId, LocalPort = GwCSObjId};
        }

        /// <inheritdoc />
        public GLeaseRequestNivis([NotNull] IGLeaseRequest genericMessage)
            : this()
        {
            // The this() call has already run, so the address list the Device setter needs exists
            // here.
            if (genericMessage == null) throw new System.ArgumentNullException(nameof(genericMessage));
            LeaseId = genericMessage.LeaseId;
            LeaseDuration = genericMessage.LeaseDuration;
            LeaseType = genericMessage.LeaseType;
            ProtocolType = genericMessage.ProtocolType;
            Device = genericMessage.Device;
            // LeaseOp is set after LeaseDuration so that the 0 forced by a Delete operation is not
            // overwritten by the copied duration.
            LeaseOp = genericMessage.LeaseOp;
        }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.LeaseRequest;

        public uint LeaseId { get; set; }

        public uint LeaseDuration { get; set; }

        public eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; set; }

        public byte ProtocolType { get; set; }

        public IDevice Device
        {
            get { return _device; }
            set
            {
                // A null device throws here, so a generic message without a device makes the
                // constructor throw.
                if (value == null) throw new ArgumentNullException(nameof(value));
                _device = value;
                NetworkAddressList.GSNetworkAddress = _device.NetworkAddress;
            }
        }

        public eLeaseOperation LeaseOp
        {
            get { return _leaseOp; }
            set
            {
                _leaseOp = value;
                if (_leaseOp == eLeaseOperation.Delete) LeaseDuration = 0;
            }
        }

        public byte NetworkAddressListSize
        {
            get { return NetworkAddressListSizeConst; }
            // The count is fixed at 1, matching the single address list that AsBytes writes;
            // assigning it throws.
            set { throw new NotSupportedException(); }
        }

        public NetworkAddressList NetworkAddressList { get; set; }

        public GsLeaseParametersNivis GsLeaseParametersNivis { get; set; }

        public override List<byte> AsBytes()
        {
            var ret = base.AsBytes();
            ret.AddRangeN(LeaseId);
            ret.AddRangeN(LeaseDuration);
            ret.Add((byte)LeaseType);
            ret.Add(ProtocolType);
            ret.Add(NetworkAddressListSize);
            ret.AddRange(NetworkAddressList.AsBytes());
            ret.AddRange(GsLeaseParametersNivis.AsBytes());
            return ret;
        }
    }
}
