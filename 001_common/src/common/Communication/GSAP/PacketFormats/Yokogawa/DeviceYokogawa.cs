/*
 * Describes a device entry as reported by a Yokogawa gateway. It extends the common device fields
 * with vendor, model and revision identifiers, and it reads the join-status byte with the Yokogawa
 * join enumeration.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    public class DeviceYokogawa : DeviceBase
    {
        public DeviceYokogawa()
        {
        }

        /// <summary>
        /// The base constructor reads the common fields and advances i. Then 4 + 2 + 2 = 8 more
        /// bytes are read, which leaves i at the start of the next entry so a caller can parse a
        /// list of devices in one pass.
        /// </summary>
        public DeviceYokogawa(List<byte> bytes, ref int i) : base(bytes, ref i)
        {
            IdentNumberVendorId = bytes.AsUint32(ref i);
            IdentNumberModelId = bytes.AsUint16(ref i);
            IdentNumberDeviceRevision = bytes.AsUint16(ref i);
        }

        public DeviceYokogawa(IDevice device) : base(device)
        {
            
        }

        public static decimal Length;

        public uint IdentNumberVendorId { get; set; }
        public ushort IdentNumberModelId { get; set; }
        public ushort IdentNumberDeviceRevision { get; set; }
      
        public override string JoinStatusText
        {
            // A byte above 0x02 has no name and prints as its number.
            get { return ((eGsap.JoinStatusYokogawa) JoinStatus).ToString(); }
        }

        public override bool IsJoined
        {
            // Only 0x02 counts as joined, so NotJoined and NowJoining both give false.
            get { return this.JoinStatus == (byte) eGsap.JoinStatusYokogawa.Joined; }
        }
    }
}
