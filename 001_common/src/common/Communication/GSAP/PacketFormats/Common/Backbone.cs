namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// Holds Backbone information
    /// </summary>
    public class Backbone
    {
        /// <summary>
        /// No default is set, so networkAddress stays null until assigned.
        /// </summary>
        public Address128 networkAddress { get; set; }
        public ushort subnetID { get; set; }
    }
}
