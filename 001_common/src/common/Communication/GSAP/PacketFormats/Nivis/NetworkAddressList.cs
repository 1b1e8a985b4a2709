/*
 * One address entry of a lease request: a 128-bit network address followed by the remote port,
 * remote object id, local port and local object id, serialized in that order.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    public class NetworkAddressList
    {
        public Address128 GSNetworkAddress { get; set; }
        public short RemotePort { get; set; }
        public short remoteObjectId { get; set; }
        public short LocalPort { get; set; }
        public short LocalObjectId { get; set; }

        public override string ToString()
        {
            return this.GetStringFromProperties();
        }

        public List<byte> AsBytes()
        {
            // GSNetworkAddress must be set before this is called; the lease request sets it
            // through its Device setter.
            var ret = GSNetworkAddress.ToList();
            ret.AddRangeN(RemotePort);
            ret.AddRangeN(remoteObjectId);
            ret.AddRangeN(LocalPort);
            ret.AddRangeN(LocalObjectId);
            return ret;
        }
    }
}
