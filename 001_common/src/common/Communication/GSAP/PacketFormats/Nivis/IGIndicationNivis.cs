namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using Common;

    /// <summary>
    /// Indication message, is the format in which the gateway delivers data to the host
    /// </summary>
    public interface IGIndicationNivis : IGIndicationBase
    {
        /// <summary>
        /// Gets or sets the Data-CRC. This is used if data is requested from the device.
        /// If the header is requested then use uint 0x0000_0000. It is to check the PData field.
        /// </summary>
        uint DataCrc { get; set; }
    }
}
