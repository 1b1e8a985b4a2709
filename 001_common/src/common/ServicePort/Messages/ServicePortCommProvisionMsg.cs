/*
 * Reads and writes a fixed 33-byte communication provisioning record: bytes 0–1 hold the network
 * id, bytes 2–17 the join key and bytes 18–32 the device tag. The byte-level properties slice Data
 * in place through the base class helpers, which demand exact lengths. ProvisionInfo copies the
 * record into a communication_provision_t object, which raises change notifications and cleans up
 * tag input. Edits to that object reach the payload only when it is assigned back to
 * ProvisionInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using common.Properties;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortCommProvisionMsg : ServicePortMessage, IServicePortMessageWithAckContent
    {
        private const int NETWORK_INDEX_START = 0;
        private const int NETWORK_INDEX_COUNT = 2;
        private const int JOINKEY_INDEX_START = 2;
        public const int JOINKEY_COUNT = 16;
        private const int DEVICETAG_INDEX_START = 18;
        public const int DEVICETAG_LENGTH = 15;
        public const int PROVISIONING_TOTAL_LENGTH = 33;

        /// <summary>
        /// Returns true only for an acknowledgement of the provisioning attribute; the payload is
        /// not inspected.
        /// </summary>
        public static bool CheckAck(ServicePortMessage ackMessage)
        {
            if (ackMessage.Attribute != ServicePortAttribute.CommunicationProvisionInfo)
                return false;
            return (ackMessage.Operation == eServicePortOperation.Ack);
        }

        #region IServicePortMessageWithAckContent
        public int NetworkIndexCount
        {
            get
            {
                return NETWORK_INDEX_COUNT;
            }
        }
        public int JoinKeyCount
        {
            get
            {
                return JOINKEY_COUNT;
            }
        }
        public int DeviceTagCount
        {
            get
            {
                return DEVICETAG_LENGTH;
            }
        }
        #endregion

        /// <summary>
        /// Starts with 33 zero bytes so the setters can write at any offset in the record.
        /// </summary>
        public ServicePortCommProvisionMsg()
            : this(ServicePortAttribute.CommunicationProvisionInfo,
                eServicePortOperation.Unkown, new byte[PROVISIONING_TOTAL_LENGTH])
        {
        }
        /// <summary>
        /// Runs the default constructor first, so Data.Count is 33 and the given payload must match
        /// it exactly or an ArgumentException is thrown. The zeros are then replaced by a copy of
        /// the payload.
        /// </summary>
        public ServicePortCommProvisionMsg(IEnumerable<byte> payLoad)
            : this()
        {
            var list = payLoad as System.Collections.Generic.IList<byte> ?? payLoad.ToList();
            if (list.Count != Data.Count)
                throw new ArgumentException("payLoad must be {0} bytes. Was {1}".SafeStringFormat(Data.Count, list.Count));
            Data.Clear();
            Data.AddRange(list);
        }

        /// <summary>
        /// Used by the registered creator. Unlike the public constructors it accepts a payload of
        /// any length, so the setters throw if that payload is shorter than 33 bytes.
        /// </summary>
        private ServicePortCommProvisionMsg(ServicePortAttribute attribute, eServicePortOperation operation,
            IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }

        /// <summary>
        /// Getters return new arrays. Setters require exactly the field's length and throw
        /// NotSupportedException otherwise.
        /// </summary>
        public byte[] NetworkId
        {
            get { return GetBytes(NETWORK_INDEX_START, NETWORK_INDEX_COUNT); }
            set { SetBytes(value, NETWORK_INDEX_START, NETWORK_INDEX_COUNT); }
        }
        public byte[] JoinKey
        {
            get { return GetBytes(JOINKEY_INDEX_START, JOINKEY_COUNT); }
            set { SetBytes(value, JOINKEY_INDEX_START, JOINKEY_COUNT); }
        }
        /// <summary>
        /// Reads ASCII up to the first zero byte in the 15-byte field. Writing pads with zeros and
        /// throws ArgumentException when the encoded text exceeds 15 bytes.
        /// </summary>
        public string DeviceTag
        {
            get { return GetString(DEVICETAG_INDEX_START, DEVICETAG_LENGTH); }
            set { SetString(value, DEVICETAG_INDEX_START, DEVICETAG_LENGTH); }
        }

        public communication_provision_t ProvisionInfo
        {
            get
            {
                // An empty payload gives null rather than an object filled with zero arrays.
                if (!this.Data.Any())
                    return null;
                return new communication_provision_t()
                {
                    NetworkId = GetUint8Array(NETWORK_INDEX_START, NETWORK_INDEX_COUNT),
                    Joinkey = GetUint8Array(JOINKEY_INDEX_START, JOINKEY_COUNT),
                    Tag =
                        Data.Skip(DEVICETAG_INDEX_START).Take(DEVICETAG_LENGTH).Select(b => (char) b).ToArray()
                };
            }
            set
            {
                // Passing "ProvisionInfo" makes a length mismatch name this property in the error.
                // A wrong-length or null member throws after any earlier fields have already been
                // written.
                SetBytes(value.NetworkId, NETWORK_INDEX_START, NETWORK_INDEX_COUNT, "ProvisionInfo");
                SetBytes(value.Joinkey, JOINKEY_INDEX_START, JOINKEY_COUNT, "ProvisionInfo");
                SetBytes(value.Tag, DEVICETAG_INDEX_START, DEVICETAG_LENGTH, "ProvisionInfo");
            }
        }

        /// <summary>
        /// Editable copy of the record that raises PropertyChanged for each field and for its
        /// derived text or number view. Its arrays start zero-filled at the record's lengths.
        /// </summary>
        public class communication_provision_t : INotifyPropertyChanged
        {
            private uint8_t[] networkID = new uint8_t[NETWORK_INDEX_COUNT];

            public uint8_t[] NetworkId
            {
                get { return this.networkID; }
                set
                {
                    // Equals on arrays compares references, so assigning a new array with the same
                    // bytes still raises both notifications.
                    if (Equals(value, this.networkID)) return;
                    this.networkID = value;
                    this.OnPropertyChanged();
                    this.OnPropertyChanged("NetworkIdDecimal");
                }
            }

            public ushort? NetworkIdDecimal
            {
                get
                {
                    // Only a two-byte id converts; anything else reads as null.
                    if (NetworkId == null || NetworkId.Length != NETWORK_INDEX_COUNT)
                        return null;
                    return NetworkId.AsUint16(0, reverseBytes: true);
                }
                set
                {
                    if (Equals(value, this.networkID)) return;
                    // Assigning through NetworkId stores the converted bytes and raises its
                    // notifications before the ones below.
                    NetworkId = value == null ? null : value.Value.AsBytes(reverseBytes: true).Select(b => (uint8_t)b).ToArray();
                    this.OnPropertyChanged();
                    this.OnPropertyChanged("NetworkId");
                }
            }

            private uint8_t[] joinkey = new uint8_t[JOINKEY_COUNT];

            public uint8_t[] Joinkey
            {
                get { return this.joinkey; }
                set
                {
                    if (Equals(value, this.joinkey)) return;
                    this.joinkey = value;
                    this.OnPropertyChanged();
                }
            }

            public string JoinKeyAsHexString
            {
                get
                {
                    uint8_t[] joinKey = Joinkey;
                    return joinKey == null ? null : joinKey.AsHexString();
                }
            }

            private char[] tag = new char[DEVICETAG_LENGTH];

            public char[] Tag
            {
                get { return this.tag; }
                set
                {
                    if (Equals(value, this.tag)) return;
                    this.tag = value;
                    this.OnPropertyChanged();
                    this.OnPropertyChanged("TagAsString");
                }
            }

            public string TagAsString
            {
                // Stops at the first NUL, so the padding left by the setter is not shown.
                get { return new string(this.tag.TakeWhile(c => c != '\0').ToArray()); }
                set
                {
                    // Uppercases the input and replaces every character other than a digit, A–Z,
                    // underscore or hyphen with '_'. It then fits the result into 15 characters:
                    // extra characters are dropped and short input is padded with NUL. For example
                    // "ab c!" becomes "AB_C_" followed by ten NULs.
                    var temp = value.ToUpper().ToCharArray();
                    for (int index = 0; index < temp.Length; index++)
                    {
                        if (!Regex.IsMatch(temp[index].ToString(), @"[0123456789A-Z_\-]"))
                        {
                            temp[index] = '_';
                        }
                    }
                    this.tag = new char[DEVICETAG_LENGTH];
                    for (int i = 0; i < DEVICETAG_LENGTH; i++)
                    {
                        if (i < temp.Length)
                            this.tag[i] = temp[i];
                        else
                            this.tag[i] = '\0';
                    }
                    this.OnPropertyChanged();
                    this.OnPropertyChanged("Tag");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so the parameterless calls
            /// report the property being set.
            /// </summary>
            [NotifyPropertyChangedInvocator]
            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Fills 16 bytes from RandomNumberGenerator and stores them through Joinkey so
            /// subscribers are notified. It returns the stored array itself.
            /// </summary>
            public uint8_t[] GenerateRandomJoinkey()
            {
                byte[] joinkey = new byte[JOINKEY_COUNT];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(joinkey);
                Joinkey = joinkey.Select(b => (uint8_t) b).ToArray();
                return Joinkey;
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages)
        {
            // Received provisioning messages go through the private constructor, so the 33-byte
            // check is skipped.
            knownMessages.Add(ServicePortAttribute.CommunicationProvisionInfo, (attr, op, payLoad) => new ServicePortCommProvisionMsg(attr, op, payLoad));
        }

        public int ByteCount
        {
            get
            {
                return PROVISIONING_TOTAL_LENGTH;
            }
        }
    }
}
