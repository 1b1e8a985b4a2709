/*
 * Builds an outgoing lease request from a generic lease request and serializes it. The lease type
 * decides which network-address and lease-parameter sub-formats are used, and it also fixes
 * DataSize. AsBytes writes three parts in order: the base lease fields, then NetworkParameters,
 * then LeaseParameters. The constructor must assign LeaseType before it touches the address,
 * because the LeaseType setter replaces both sub-format objects.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Yokogawa.SubFormats;
using common.Properties;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    class GLeaseRequestYokogawa : GLeaseRequestYokogawaBase
    {
        private eGsap.EnumGLeaseRequest.LeaseType _leaseType;
        public GLeaseRequestYokogawa([NotNull] IGLeaseRequest genericMessage)
        {
            if (genericMessage == null)
                throw new ArgumentNullException("genericMessage");
            if (genericMessage.Device == null)
                throw new ArgumentNullException("genericMessage.Device");
            if (genericMessage.Device.NetworkAddress == null)
                throw new ArgumentNullException("genericMessage.Device.NetworkAddress");

            // This must come first. The setter allocates fresh NetworkParameters and
            // LeaseParameters, so an address stored earlier would be lost. An unsupported lease
            // type throws NotSupportedException here.
            LeaseType = genericMessage.LeaseType;
            // The address is written straight into the sub-format rather than through the base
            // Device setter, so the Device property stays null on this instance.
            NetworkParameters.Address = genericMessage.Device.NetworkAddress;
            LeaseId = genericMessage.LeaseId;
            // The LeaseOp setter also copies the numeric value into Leaseoperation, and
            // Leaseoperation is the field the base AsBytes serializes.
            LeaseOp = genericMessage.LeaseOp;
        }

        /// <summary>
        /// Set and Get LeaseType
        /// </summary>
        public sealed override eGsap.EnumGLeaseRequest.LeaseType LeaseType {
            get { return _leaseType; }
            set
            {
                _leaseType = value;
                // Each case sets a constant DataSize. It is not recomputed later, so filling
                // ListOfObjectAttributeIndexSize or changing a sub-format afterwards leaves
                // DataSize unchanged.
                switch (_leaseType)
                {
                    case eGsap.EnumGLeaseRequest.LeaseType.Subscriber:
                        NetworkParameters = new GLeaseNetworkAddressParametersSubscriberOrPublishLease();
                        // A subscriber gets a Period of 2 where a publisher gets 8. Both keep a
                        // StaleLimit of 30 and a Phase of 0.
                        LeaseParameters = new GLeaseParametersSubscriberOrPublisher
                        {
                            Period = 2,
                            StaleLimit = 30
                        };
                        DataSize = 42;
                        break;
                    case eGsap.EnumGLeaseRequest.LeaseType.Publisher:
                        NetworkParameters = new GLeaseNetworkAddressParametersSubscriberOrPublishLease();
                        LeaseParameters = new GLeaseParametersSubscriberOrPublisher
                        {
                            Period = 8,
                            StaleLimit = 30
                        };
                        DataSize = 42;
                        break;
                    case eGsap.EnumGLeaseRequest.LeaseType.Client:
                        NetworkParameters = new GLeaseNetworkAddressParametersClientServerLease();
                        LeaseParameters = new GLeaseParametersClient();
                        DataSize = 38;
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Lease Type: {0} is not supported.", _leaseType));
                }
            }
        }

        public override uint DataSize { get; set; }

        public sealed override SubFormats.IGLeaseNetworkAddressParameters NetworkParameters { get; set; }
        public override SubFormats.IGLeaseParameters LeaseParameters { get; set; }

        /// <summary>
        /// The base lease fields come first, then the address block, then the parameters. Swapping
        /// the two AddRange calls changes the wire layout.
        /// </summary>
        public override List<byte> AsBytes()
        {
            var data = base.AsBytes();
            data.AddRange(NetworkParameters.AsBytes());
            data.AddRange(LeaseParameters.AsBytes());
            return data;
        }
    }
}
