namespace common.Communication.GSAP.PacketFormats.Yokogawa.SubFormats
{
    using System.Collections.Generic;
    using Common;

    /// <summary>
    /// For use with Yokogawa gw only!!!
    /// </summary>
    public interface IGLeaseNetworkAddressParameters
    {
        Address128 Address { get; set; }

        /// <summary>
        /// The byte representation of the Lease Parameters
        /// </summary>
        List<byte> AsBytes();
    }

    /// <summary>
    /// Both parameter types expose only their byte form through AsBytes.
    /// </summary>
    public interface IGLeaseParameters
    {
        List<byte> AsBytes();
    }
}
