/*
 * The address block of a subscriber or publisher lease. It writes the address, then the subscriber
 * port, dispersion object id, publisher port and concentrator object id through AddRangeN. An
 * optional 8-byte attribute list follows. Both ports default to 0xF0B2, and the object ids default
 * to the Gs01Specific constants.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa.SubFormats
{
    public class GLeaseNetworkAddressParametersSubscriberOrPublishLease : IGLeaseNetworkAddressParameters
    {
        private Address128 _address;
        /// <summary>
        /// Set and Get address
        /// </summary>
        public Address128 Address
        {
            // When unset, the getter returns a new Address128 on each read without storing it, so
            // changes to that object do not persist.
            get { return _address ?? new Address128(); }
            set { _address = value; }
        }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }

        public List<byte> AsBytes()
        {
            var data = new List<byte>();
            data.AddRange(Address);
            data.AddRangeN(SubscriberPort);
            data.AddRangeN(DispersionObjectId);
            data.AddRangeN(PublisherPort);
            data.AddRangeN(ConcentratorObjectId);
            // The list must hold exactly 0 or 8 bytes. Any other length is only caught here, when
            // the request is serialized, not when the list is filled.
            if (ListOfObjectAttributeIndexSize.Count == 8)
                data.AddRange(ListOfObjectAttributeIndexSize);
            else if (ListOfObjectAttributeIndexSize.Count != 0)
                throw new NotSupportedException(string.Format("ListOfObjectAttributeIndexSize must be of length 0 or 8, but is: {0}", ListOfObjectAttributeIndexSize.Count));

            return data;
        }

        /// <summary>
        /// SubscriberPort and PublisherPort share the same default of 0xF0B2.
        /// </summary>
        public ushort SubscriberPort { get; set; } = 0xF0B2;
        public ushort DispersionObjectId { get; set; } = Gs01Specific.ObjectIds.ISA100_DISPERSION_OBJECT;
        public ushort PublisherPort { get; set; } = 0xF0B2;
        public ushort ConcentratorObjectId { get; set; } = Gs01Specific.ObjectIds.ISA100_CONCENTRATOR_OBJECT;
        /// <summary>
        /// The number of bytes of attached data to be returned with each update (on a per UL object basis).
        /// </summary>
        public List<byte> ListOfObjectAttributeIndexSize { get; } = new List<byte>();
    }
}
