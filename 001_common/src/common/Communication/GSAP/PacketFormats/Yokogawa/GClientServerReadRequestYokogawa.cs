using System;
using System.Collections.Generic;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    /// <summary>
    /// All integers must be Little Endian
    /// </summary>
    public class GClientServerReadRequestYokogawa : GClientServerRequestYokogawaBase, IGClientServerReadRequest
    {
        public override aslServiceType Operation { get; set; } = aslServiceType.Read;

        public GClientServerReadRequestYokogawa([NotNull] IGClientServerReadRequest genericMessage)
        {
            if (genericMessage == null)
            {
                throw new ArgumentNullException(nameof(genericMessage));
            }
            // Header fields defined in base constructor
            ObjectId = genericMessage.ObjectId;
            AttributeId = genericMessage.AttributeId;
            Index1 = genericMessage.Index1;
            Index2 = genericMessage.Index2;
        }

        /// <summary>
        /// Derived from the encoded request: 6 fixed bytes plus the APDU length. Assigning it
        /// always throws.
        /// </summary>
        public override uint DataSize
        {
            get { return (uint) (6 + GSRequestData.Count); }
            set { throw new NotSupportedException("Setting this property makes no sense!"); }
        }

        /// <summary>
        /// ObjectId identifies the object in a router to which this apl/clientServer/request APDU is addressed.
        /// </summary>
        public sealed override ushort ObjectId { get; set; }

        /// <summary>
        /// AttributeId identifies the attribute in the addressed object to which this APDU is directed
        /// </summary>
        public ushort AttributeId { get; set; }


        /// <summary>
        /// Index1 is omitted for any attribute that does not support this offset.
        /// </summary>
        public ushort? Index1 { get; set; }

        /// <summary>
        /// Index2 is omitted if Index is omitted
        /// </summary>
        public ushort? Index2 { get; set; }

        /// <summary>
        /// The length of GSRequestData is the length of the APDU AND it's the same as the request APDU in section 8.8.4.1 sent to the device
        /// Lenght 6 + objectID(2) + Attribute ID(2) + [Index 1 (2) + Index 2 (2)] 
        /// </summary>
        public override List<byte> GSRequestData
        {
            get
            {
                // Rebuilt on every read, so DataSize always reflects the current field values.
                var header = new IsaHeaderobjAddress();
                header.ServiceType = aslServiceType.Read;
                // ObjectId and AttributeId are cast to byte here, so only the low byte of each is
                // encoded.
                var isaApduReadRequest = new IsaApduReadRequest( header, 0, (byte) ObjectId);
                isaApduReadRequest.Attribute = (byte)AttributeId;
                // Indexes are set only when present. Absent ones keep the APDU's own defaults.
                if (Index1.HasValue)
                {
                    isaApduReadRequest.Index1 = Index1.Value;
                }
                if (Index2.HasValue)
                {
                    isaApduReadRequest.Index2 = Index2.Value;
                }
                
                return isaApduReadRequest.AsBytes();
            }
        }

        public override string ToString()
        {
            // If formatting the properties throws, a warning is logged and the base text is
            // returned, so ToString itself does not throw.
            try
            {
                return Utility.GetStringFromProperties(this);
            }
            catch (Exception e)
            {
                new Logger("GClientServerReadRequestYokogawa").LogWarning($"ToString() failed for {base.ToString()}: {e}");
                return base.ToString();
            }
        }
    }
}
