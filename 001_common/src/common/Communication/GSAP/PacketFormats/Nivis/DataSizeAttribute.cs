/*
 * Marker attribute with no members, applied to the execute request's RequestLength.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System;

    public class DataSizeAttribute : Attribute
    { }
}
