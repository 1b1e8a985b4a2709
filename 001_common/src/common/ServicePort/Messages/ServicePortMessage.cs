/*
 * Base for service port messages: an attribute carrying an object id and an attribute id, an
 * operation, and a mutable payload list. Subclasses read and write fixed offsets in Data with the
 * protected byte and string helpers, and override DataAsText. ToString uses DataAsText and falls
 * back to raw hex when formatting fails. ParsedPayload and GetPayloadValue decode the payload
 * through the attribute's own Parse, and equality compares attribute, operation and payload
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using common.Properties;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortMessage : IEquatable<ServicePortMessage>
    {
        // Delimiters
        public const byte StartByte = 0xF1;
        public const byte SERVICEPORT_MSG_ESCAPE_NEXT_BYTE = 0xF2;   

        /// <summary>
        /// Used only by ToString to report formatting failures.
        /// </summary>
        readonly protected Logger _logger = new Logger("ServicePortMsg");
        /// <summary>
        /// Copies the given bytes into a new list; null gives an empty payload.
        /// </summary>
        public ServicePortMessage(IEnumerable<byte> data)
        {
            Data = new List<byte>();
            if (data != null)
                Data.AddRange(data);
        }
        public ServicePortMessage()
            : this((IEnumerable<byte>)null)
        {

        }
        public ServicePortMessage(ServicePortAttribute attribute)
            : this((IEnumerable<byte>)null)
        {
            _attribute = attribute;
        }

        public ServicePortMessage(string attributeId, eServicePortOperation operation, IEnumerable<byte> payLoad = null)
            :this(ServicePortAttribute.Get(attributeId), operation, payLoad)
        {
        }
        public ServicePortMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad = null)
            : this(payLoad)
        {
            _attribute = attribute;
            Operation = operation;
        }
        public ServicePortMessage(eModuleId objectId, byte attributeId, eServicePortOperation operation, IEnumerable<byte> payload = null)
            : this(new ServicePortAttribute(objectId, attributeId), operation, payload)
        {            
        }

        /// <summary>
        /// Both setters write into the Attribute instance this message holds, not a copy, so
        /// anything else referencing that instance sees the change.
        /// </summary>
        public eModuleId ObjectId
        {
            get { return this.Attribute.ObjectId; }
            set { this.Attribute.ObjectId = value; }
        }

        public byte AttributeId
        {
            get { return this.Attribute.AttributeId; }
            set { this.Attribute.AttributeId = value; }
        }

        /// <summary>
        /// Constructors that receive no attribute keep this fresh default instance, which
        /// CreateWriteFromAck and the Nack constructor then fill in.
        /// </summary>
        private readonly ServicePortAttribute _attribute = new ServicePortAttribute();
        public ServicePortAttribute Attribute { get { return _attribute; } }

        public eServicePortOperation Operation { get; set; }

        public List<byte> Data { get; }

        public virtual ObservableDictionary<string, object> ParsedPayload
        {
            // Each access calls Attribute.Parse on the current Data.
            get { return Attribute.Parse(Data); }
        }

        public object this[string propertyName]
        {
            get { return ParsedPayload[propertyName]; }
            set { ParsedPayload[propertyName] = value; }
        }

        /// <summary>
        /// Treats this message as the candidate reply. It matches when the attributes are equal and
        /// this message is an Ack or Nack; the operation of msg is not checked.
        /// </summary>
        public bool IsResponse(ServicePortMessage msg)
        {
            if (msg.Attribute != this.Attribute)
                return false;
            if (this.Operation == eServicePortOperation.Ack ||
                this.Operation == eServicePortOperation.Nack)
                return true;
            return false;
        }

        protected virtual string DataAsText
        {
            get { return Attribute.DataAsText(Data); }
        }

        public T GetPayloadValue<T>(string name = null)
        {
            try
            {
                // Without a name, the parsed payload must have exactly one entry, and that entry's
                // value is returned. Otherwise a ServicePortException reports the count.
                if (string.IsNullOrEmpty(name))
                {
                    if (ParsedPayload.Count != 1)
                        throw new ServicePortException(string.Format("Cannot get value when payload contains {0} items.", ParsedPayload.Count));
                    var pair = ParsedPayload.Single();
                    return (T) pair.Value;
                }
                return (T) ParsedPayload[name];
            }
            catch (KeyNotFoundException)
            {
                // Missing keys and failed casts are rethrown as ServicePortException, the first
                // listing the available keys. Exceptions of other types pass through unchanged.
                throw new ServicePortException(string.Format("{0} does not contain '{1}', available keys are {2}",
                    "ParsedPayload", name, string.Join(",", this.ParsedPayload.Keys)));
            }
            catch (InvalidCastException e)
            {
                throw new ServicePortException(string.Format("Could not cast value '{0}' in {1} to {2}",
                    name, this, typeof (T)), e);
            }
        }

        public override string ToString()
        {
            try
            {
                // The operation name is cut to five characters and padded to five columns,
                // followed by the attribute and the payload text.
                return string.Format("{0,-5}:{1} :{2}",
                    this.Operation.ToString().Truncate(5), this.Attribute, this.DataAsText);
            }
            catch (Exception ex)
            {
                // Any failure in DataAsText or attribute formatting is logged, and the raw payload
                // is shown as hex instead.
                this._logger.LogWarning("Error converting {0} to string. Change in schema? Error was {1}", this.Attribute, ex);
                return string.Format("{0,-5}:{1} :RAW:{2}",
                    this.Operation.ToString().Truncate(5), this.Attribute, this.Data.AsHexString());
            }
        }

        public string AsHexString()
        {
            // Writes object id, attribute id, operation and payload length as two hex digits each,
            // then the payload in hex; the length is cast to a byte.
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4}",
    (byte)this.ObjectId,
    this.AttributeId,
    (byte)this.Operation,
    (byte)this.Data.Count,
    this.Data.AsHexString());
        }

        /// <summary>
        /// Returns fewer than count bytes when Data ends early.
        /// </summary>
        protected byte[] GetBytes(int start, int count)
        {
            return Data.Skip(start).Take(count).ToArray();
        }
        protected uint8_t[] GetUint8Array(int start, int count)
        {
            return Data.Skip(start).Take(count).Select(b=>(uint8_t)b).ToArray();
        }
        /// <summary>
        /// Overwrites count bytes from start in place and never grows Data, so Data must already
        /// hold start + count bytes. A length mismatch throws NotSupportedException naming the
        /// caller's property, e.g. "JoinKey is 16 bytes, got 8".
        /// </summary>
        protected void SetBytes(byte[] value, int start, int count, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null )
        {
            if (value.Length != count)
                throw new NotSupportedException("{0} is {1} bytes, got {2}".SafeStringFormat(propertyName, count, value.Length));
            for (int i = 0; i < count; i++)
                this.Data[i + start] = value[i];
        }

        /// <summary>
        /// Converts each value to a byte and delegates, keeping the caller's property name for the
        /// error.
        /// </summary>
        protected void SetBytes(IEnumerable<uint8_t> value, int start, int count,
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            SetBytes(value.Select(v => (byte)v).ToArray(), start, count, propertyName);
        }
        protected void SetBytes(IEnumerable<char> value, int start, int count,
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            SetBytes(value.Select(v => (byte)v).ToArray(), start, count, propertyName);
        }

        protected string GetString(int start, int maxLen)
        {
            // Stops at the first zero byte, so a padded field returns only its text.
            return Encoding.ASCII.GetString(Data.Skip(start).Take(maxLen).TakeWhile(c=>c!=0).ToArray());
        }

        /// <summary>
        /// Encodes as ASCII and throws ArgumentException when the result is longer than maxLen;
        /// otherwise the rest is padded with zeros. For example, "AB" with maxLen 4 writes 41 42 00
        /// 00.
        /// </summary>
        protected void SetString(string value, int start, int maxLen)
        {
            var arr = Encoding.ASCII.GetBytes(value);
            if(arr.Length > maxLen)
                throw new ArgumentException("deviceTag length is {0}, maxLen is {1}".SafeStringFormat(arr.Length, maxLen));
            for (int i = 0; i < maxLen; i++)
                this.Data[i + start] = i < arr.Length ? arr[i] : (byte)0;
        }



        #region Equality Members
        public bool Equals(ServicePortMessage other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The typed comparison ignores the runtime type, so a subclass and a base message with
            // equal attribute, operation and payload compare equal here.
            return Equals(_attribute, other._attribute) && Operation == other.Operation && Data.SequenceEqual( other.Data );
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Unlike the typed overload, this one requires identical runtime types. The == and !=
            // operators go through object.Equals and so use this check.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ServicePortMessage)obj);
        }

        public override int GetHashCode()
        {
            // Payload bytes are folded by content (seed 17, then times 31 plus each byte), so
            // equal payloads hash alike, as Equals requires.
            return ((((_attribute != null ? _attribute.GetHashCode() : 0) * 397) ^ (int)Operation) * 397) ^ (Data != null ? Data.Aggregate(17, (hash, b) => hash * 31 + b) : 0);
        }

        public static bool operator ==(ServicePortMessage left, ServicePortMessage right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ServicePortMessage left, ServicePortMessage right)
        {
            return !Equals(left, right);
        }
        #endregion

        /// <summary>
        /// Copies only the object and attribute ids of the ack into the new message's default
        /// attribute and sets the operation to Write. It stores props in that attribute's
        /// Properties, and Data stays empty.
        /// </summary>
        public static ServicePortMessage CreateWriteFromAck(ServicePortMessage ack, IDictionary<string, object> props)
        {
            var ret = new ServicePortMessage
            {
                ObjectId = ack.ObjectId,
                AttributeId = ack.AttributeId,
                Operation = eServicePortOperation.Write
            };
            foreach (var propName in props.Keys)
            {
                ret.Attribute.Properties[propName] = props[propName];
            }
            return ret;
        }
        /// <summary>
        /// The appending helpers return this so calls can be chained, e.g. msg.Add(1).AddUInt16(5).
        /// </summary>
        public ServicePortMessage Add(byte value)
        {
            Data.Add(value);
            return this;
        }
        public ServicePortMessage AddUInt16(ushort val)
        {
            Data.AddRange(val.AsBytes());
            return this;
        }
        public ServicePortMessage Add(IEnumerable<byte> data)
        {
            Data.AddRange(data);
            return this;
        }
    }    
}
