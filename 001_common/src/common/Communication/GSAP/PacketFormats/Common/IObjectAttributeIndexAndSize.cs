namespace common.Communication.GSAP.PacketFormats.Common
{
    using common.Communication.ISA100.Generic;

    /// <summary>
    /// Read-only description of one entry: object id, attribute, index, size, and whether it is
    /// safety data.
    /// </summary>
    public interface IObjectAttributeIndexAndSize
    {
        eIsaZalleNoObjectIds Obj { get; }

        ushort Attr { get; }

        ushort Index { get; }

        ushort Size { get; }

        bool IsSafety { get; }
    }
}
