/*
 * Plain nested containers for a network topology: devices with their neighbors and graphs, and
 * backbones with address and subnet. Each list sits beside its own count field. Nothing here ties
 * a count to its list's length or creates the lists, so they start as null.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;

namespace common.Communication.GSAP.PacketFormats.Nivis
{
    public class Topology
    {
        public ushort numberOfDevices { get; set; }
        public ushort numberOfBackbones { get; set; }

        public List<TopologyDevice> devicesList { get; set; }
        public List<Backbone> backboneList { get; set; }
    }

    public class TopologyDevice
    {
        public Address128 networkAddress { get; set; }
        public ushort numberOfNeighbours { get; set; }
        public ushort numberOfGraphs { get; set; }
        public List<Neighbor> neighborList { get; set; }
        public List<Graph> graphList { get; set; }
    }

    public class Graph
    {
        public ushort graphIdentifier { get; set; }
        public ushort numberOfMembers { get; set; }
        public List<Address128> graphMemberList { get; set; }
    }

    public class Neighbor
    {
        public Address128 networkAddress { get; set; }
        public byte clockSource { get; set; }
    }
}
