using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Communication.ISA100.Generic;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    /// <summary>
    /// Wraps an ISA100 write-request APDU. Object, attribute, indices and data are read from and
    /// written to that APDU, so this class keeps no separate copies of them.
    /// </summary>
    public class GClientServerWriteRequestYokogawa : GClientServerRequestYokogawaBase,
                                                     IGClientServerWriteRequest
    {
        #region Property

        /// <summary>
        /// Field to represent the APDU 00 - request - write operation
        /// </summary>
        private readonly common.Communication.ISA100.Generic.IsaApduWriteRequest _apdu;

        #endregion

        #region Constructor

        /// <summary>
        /// Copies a generic write request. A null message throws ArgumentNullException.
        /// </summary>
        public GClientServerWriteRequestYokogawa([NotNull]IGClientServerWriteRequest genericMessage)
        {
            if (genericMessage == null)
                throw new ArgumentNullException("genericMessage");
            var header = new IsaHeaderobjAddress(null) { ServiceType = aslServiceType.Write };
            // ObjectId is narrowed to a byte, so only the low 8 bits survive: 0x0105 becomes 5.
            _apdu = new IsaApduWriteRequest(header, 0, (byte) genericMessage.ObjectId, null);
            _apdu.RequestData.AddRange(genericMessage.RequestData);
            // _apdu must already be assigned here, because this setter writes straight into it.
            // Values above 191 throw at this point.
            AttributeId = genericMessage.AttributeId;
            // Index1 is copied only when present. The null path of the setter would switch the
            // APDU to the no-index form.
            if (genericMessage.Index1.HasValue)
                Index1 = genericMessage.Index1.Value;
        }

        #endregion

        #region Overide properties

        public sealed override ushort ObjectId
        {
            // Set auto property to the object property
            get { return _apdu.DstObjId; }
            // This setter also keeps only the low 8 bits.
            set { _apdu.DstObjId = (byte) value; }
        }

        public override aslServiceType Operation { get; set; } = aslServiceType.Write;
        #endregion

        #region IGClientServerWriteRequest Members

        /// <summary>
        /// Set a 6 bit attribute to the given value
        /// </summary>
        public ushort AttributeId
        {
            get { return _apdu.Attribute; }
            set
            {
                // Accepts 0..191. Larger values throw NotImplementedException, not an argument
                // exception.
                if (value > 191)
                    throw new NotImplementedException("Only 6-bit attribute mode currently implemented");

                _apdu.Attribute = (byte) value;
            }
        }

        /// <summary>
        /// Set a 6/7-bit index1, if null, Attribute will be set to no index
        /// </summary>
        public ushort? Index1
        {
            get { return _apdu.Index1; }
            set
            {
                // A null value compares false here, so it falls through to the no-index branch.
                if (value > 127)
                    throw new NotImplementedException("Only 7-bit indexing currently imlpemented");

                // Null only changes AttributeForm; the stored Index1 is left as it was.
                if (value.HasValue)
                {
                    _apdu.Index1 = (byte)value.Value;
                } else
                _apdu.AttributeForm = eAttributeForm.sixBitNoIndex;
            }
        }

        /// <summary>
        /// Set a 6/7-bit index2, if null, Attribute will be set to no index
        /// </summary>
        public ushort? Index2
        {
            get { return _apdu.Index2; }
            set
            {
                if (value > 127)
                    throw new NotImplementedException("Only 7-bit indexing currently imlpemented");

                // Setting either index to null selects the same six-bit no-index form.
                if (value.HasValue)
                {
                    _apdu.Index2 = (byte)value.Value;
                }
                else
                    _apdu.AttributeForm = eAttributeForm.sixBitNoIndex;
            }
        }

       
        /// <summary>
        /// The (service) data to write
        /// </summary>
        public List<byte> RequestData
        {
            get { return _apdu.RequestData; }
        }

        /// <summary>
        /// This is the complete GSAP request (from protocolype to end)
        /// </summary>
        public override List<byte> GSRequestData
        {
            // The APDU is serialized again on every read; nothing is cached.
            get
            {
                // Return the apdu bytes exclusive the request header
                return _apdu.AsBytes();
            }
        }

        public override uint DataSize
        {
            // 6 plus the APDU length, so a 10-byte APDU gives 16. Each read serializes the APDU
            // again, and setting it always throws.
            get { return (uint)(6 + GSRequestData.Count); }
            set { throw new NotSupportedException("Setting datasize makes no sense"); }
        }

        #endregion


        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }
    }
}
