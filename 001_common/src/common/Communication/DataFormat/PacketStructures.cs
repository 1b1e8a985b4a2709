/*
 * Fixed entries of a device's publish list, each one an ObjectAttributeIndexAndSize with index 0
 * and a preset object, attribute and size. Equality covers all four fields, so a new instance can
 * be searched for in a subscribed structure; a channel does this with the safety entry to check
 * the gas value format it receives. The two exceptions report an attribute or object id that a
 * lookup did not find and name the value in their message.
 */
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using static common.Communication.Profisafe.DataFormat.IPar;

namespace common.Communication.DataFormat
{
    /// <summary>The UAPMO diagnostic status.</summary>
    public class DiagstatusPacketStructure : ObjectAttributeIndexAndSize
    {
        public DiagstatusPacketStructure()
            : base(eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.DiagStatus, 0, IsaConst.SizeOfDiagStatus) { }
    }

    /// <summary>The methane process value.</summary>
    public class PvMethanePacketStructure : ObjectAttributeIndexAndSize
    {
        /// <summary>
        /// The three process-value entries share attribute and size and differ only in object id,
        /// so each one matches its own item in a publish structure.
        /// </summary>
        public PvMethanePacketStructure()
            : base(eIsaZalleNoObjectIds.PvMethane, (ushort)eAnalogInputAttr.Value, 0, IsaConst.SizeOfProcessValue) { }
    }

    /// <summary>The propane process value.</summary>
    public class PvPropanePacketStructure : ObjectAttributeIndexAndSize
    {
        public PvPropanePacketStructure()
            : base(eIsaZalleNoObjectIds.PvPropane, (ushort)eAnalogInputAttr.Value, 0, IsaConst.SizeOfProcessValue) { }
    }

    /// <summary>The gas process value in ppm.</summary>
    public class PvGasPpmPacketStructure : ObjectAttributeIndexAndSize
    {
        public PvGasPpmPacketStructure()
            : base(eIsaZalleNoObjectIds.PvGasPpm, (ushort)eAnalogInputAttr.Value, 0, IsaConst.SizeOfProcessValue) { }
    }

    /// <summary>The PROFIsafe response of the custom object, with the gas value as a float or an integer.</summary>
    public class SafeUplinkPacketStructure : ObjectAttributeIndexAndSize
    {
        /// <summary>
        /// The format picks attribute and size together: INTEGER gives the integer response
        /// attribute and size, and any other value gives the float ones, so an entry never mixes
        /// them.
        /// </summary>
        public SafeUplinkPacketStructure(eGasValueFormat valueFormat)
            : base(eIsaZalleNoObjectIds.Custom,
                (ushort)(valueFormat == eGasValueFormat.INTEGER ? eCustomAttr.PsResponseInteger : eCustomAttr.PsResponseFloat), 0,
                valueFormat == eGasValueFormat.INTEGER ? IsaConst.SizeOfUplinkSafetyPacketInteger : IsaConst.SizeOfUplinkSafetyPacketFloat) { }
    }

    public class AttributeNotFoundException : System.Exception
    {
        public AttributeNotFoundException(ushort attr) : base($"Attribute {attr} not found") { }
    }

    public class ObjectIdNotFoundException : System.Exception
    {
        public ObjectIdNotFoundException(eIsaZalleNoObjectIds objectId) : base($"Object id {objectId} not found") { }
    }
}
