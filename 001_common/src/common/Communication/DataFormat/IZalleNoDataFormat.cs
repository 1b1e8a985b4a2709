using System.Collections.Generic;

namespace common.Communication.DataFormat
{
    /// <summary>
    /// One item of a device's published data, as it stands on the wire.
    /// </summary>
    public interface IZalleNoDataFormat
    {
        /// <summary>
        /// Number of bytes this item takes up in the wire layout.
        /// </summary>
        int Length { get; }

        List<byte> AsBytes();
    }
}
