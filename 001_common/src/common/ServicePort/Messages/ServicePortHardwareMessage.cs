/*
 * Carries the hardware id as a four-byte payload: a 16-bit serial number in bytes 0 and 1, the
 * major revision in byte 2 and the minor revision in byte 3. The parameterless constructor builds
 * a Read request, and the three-value constructor turns it into a Write and fills the fields
 * through the property setters. Each getter returns null unless the payload has exactly four
 * bytes. Each setter first resets a payload of any other length to four 0xFF bytes.
 */
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.Messages {
    public class ServicePortHardwareMessage : ServicePortMessage {
        public ServicePortHardwareMessage() : this(ServicePortAttribute.HwId, eServicePortOperation.Read, null) { }
        internal ServicePortHardwareMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) { }
        public ServicePortHardwareMessage(IEnumerable<byte> data) : this(ServicePortAttribute.HwId, eServicePortOperation.Unkown, data) { }
        /// <summary>
        /// Chains to the Read constructor, then switches to Write. The first setter pads Data to
        /// four 0xFF bytes, and the later setters overwrite their own positions.
        /// </summary>
        public ServicePortHardwareMessage(ushort serialNumber, char majorChar, byte minor) : this() {
            Operation = eServicePortOperation.Write;
            SerialNumber = serialNumber;
            MajorChar = majorChar;
            Minor = minor;
        }

        #region --- reactive properties ---
        public ushort? SerialNumber {
            get {
                return this.DataIsValid ? (ushort?)Data.AsUint16() : null;
            }
            set {
                // Clearing one field empties the whole payload, so all three getters then return
                // null.
                if (!value.HasValue) {
                    Data.Clear();
                    return;
                }

                EnsureData();
                var bytes = value.Value.AsBytes();
                Data[0] = bytes[0];
                Data[1] = bytes[1];
            }
        }

        public byte? Major {
            get {
                return this.DataIsValid ? (byte?)Data[2] : null;
            }
            set {
                if (!value.HasValue) {
                    Data.Clear();
                    return;
                }

                EnsureData();
                Data[2] = value.Value;
            }
        }

        public byte? Minor {
            get {
                return this.DataIsValid ? (byte?)Data[3] : null;
            }
            set {
                if (!value.HasValue) {
                    Data.Clear();
                    return;
                }

                EnsureData();
                Data[3] = value.Value;
            }
        }
        #endregion

        /// <summary>
        /// Minor is printed as two hex digits, so 10 shows as 0A.
        /// </summary>
        public override string ToString() => this.DataIsValid ? $"SerialNumber: {SerialNumber}, Major: {MajorChar}, Minor: {Minor:X2}" : base.ToString();

        private void EnsureData() {
            if (DataIsValid) {
                return;
            }
            Data.Clear();
            // Existing content of the wrong length is discarded, not kept.
            Data.AddRange(Enumerable.Repeat((byte)255, DataCount));
        }

        private static int DataCount => 4;
        public virtual bool DataIsValid => this.Data != null && this.Data.Count == DataCount;

        public char MajorChar {
            get {
                // Major is stored as an offset from 'A': Major 2 reads as 'C', and setting 'C'
                // stores 2.
                return (char)('A' + this.Major);
            }
            set {
                this.Major = (byte)(value - 'A');
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.HwId,
                (attr, op, payLoad) => {
                    return new ServicePortHardwareMessage(attr, op, payLoad);
                });
        }
    }
}
