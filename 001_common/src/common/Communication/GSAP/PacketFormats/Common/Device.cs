using System.Collections.Generic;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// A generic implementation of IDevice. 
    /// </summary>
    public class Device : DeviceBase
    {
        #region Constructors

        /// <summary>
        /// Constructs a device from input bytes starting at i (i is updated as bytes are consumed)
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="i"></param>
        public Device(List<byte> bytes, ref int i)
            : base(bytes, ref i)
        { }

        /// <summary>
        /// Copies every field of the given device, as in the base constructor.
        /// </summary>
        public Device(IDevice device)
            : base(device)
        { }

        public Device()
        { }

        #endregion

        #region Overrides of DeviceBase

        /// <summary>
        /// Join status as text
        /// </summary>
        public override string JoinStatusText
        {
            get
            {
                // Casts the raw byte to the join status enum. A byte with no named member prints
                // as its number.
                return ((eGsap.JoinStatusNivis)JoinStatus).ToString();
            }
        }

        /// <summary>
        /// Returns if the device is joined 
        /// </summary>
        public override bool IsJoined
        {
            // Only the fully joined and configured state counts as joined. Every other status byte
            // is false.
            get { return JoinStatus == (byte)eGsap.JoinStatusNivis.JOINED_AND_CONFIGURED; }
        }

        #endregion
    }
}
