/*
 * The address block of a client lease: the peer address, then the remote and local ports as two
 * 16-bit values. The constructor sets the ports to the Device and Gw ports, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa.SubFormats
{
    public class GLeaseNetworkAddressParametersClientServerLease : IGLeaseNetworkAddressParameters
    {

        public GLeaseNetworkAddressParametersClientServerLease()
        {
            RemotePort = eGsap.UapPort.Device;
            LocalPort = eGsap.UapPort.Gw;
        }

        private Address128 _address;

        /// <summary>
        /// Set and Get address
        /// </summary>
        public Address128 Address
        {
            // When unset, the getter returns a new Address128 on each read and does not store it.
            // Changes made to that returned object are lost.
            get { return _address ?? new Address128(); }
            set { _address = value; }
        }
        public ushort RemotePort { get; set; }
        public ushort LocalPort { get; set; }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }

        public List<byte> AsBytes()
        {
            // The address bytes come first, then RemotePort, then LocalPort.
            var list = Address.ToList();
            list.AddRangeN(RemotePort);
            list.AddRangeN(LocalPort);
            return list;
        }
    }
}
