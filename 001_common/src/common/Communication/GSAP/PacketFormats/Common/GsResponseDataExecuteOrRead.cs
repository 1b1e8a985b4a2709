using System.Collections.Generic;
using System.Linq;
using common.Communication.ISA100.Generic;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// Holds Read/Execute response data from device.
    /// </summary>
    [System.Serializable]
    public sealed class GsResponseDataExecuteOrRead : GsResponseDataBase, IGsResponseDataExecuteOrRead
    {
        #region vars
        private List<byte> _reqData;

        private ushort? _length; 
        #endregion

        #region Properties

        public uint TxuSeconds { get; set; }
        [DataSize]
        public ushort Length
        {
            // When unset, the length is taken from Data.Count on first read and cached. Later
            // changes to Data do not update it.
            get { return _length ?? (ushort) (_length = (ushort) Data.Count); }
            set { _length = value; }
        }
        /// <summary>
        /// Raw data was returned from device with this request
        /// </summary>
        public List<byte> Data
        {
            get { return _reqData ?? (_reqData = new List<byte>()); }
            set { _reqData = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create response data on execute and read request from raw bytes starting as index i
        /// </summary>
        /// <param name="bytes">raw bytes from device</param>
        /// <param name="i">index where to start reading from bytes</param>
        public GsResponseDataExecuteOrRead(List<byte> bytes, ref int i)
            : base(bytes, ref i)
        {
            // Data takes at most Length bytes and takes fewer, without error, when the buffer is
            // short. i is left at the start of the data, not past it.
            Length = bytes.AsUint16(ref i, true);
            Data = bytes.Skip(i).Take(Length).ToList();
        }

        public GsResponseDataExecuteOrRead()
        { }
        #endregion

        public override string ToString()
        {
            // The data is shown twice, as hex and as text.
            return string.Format("Length: {0}, Data: {1}({2})", Length, Data.AsHexString(), Data.AsAsciiTextSafe());
        }
    }
}
