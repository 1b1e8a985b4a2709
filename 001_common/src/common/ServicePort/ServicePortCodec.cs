/*
 * Frames service port messages on a byte stream in both directions. Parse consumes bytes from the
 * front of a receive buffer the caller owns, resynchronizes on the start byte and passes each
 * frame to CreateMessageFromData. That method unescapes the payload and picks a message type by
 * operation, using the creators the static constructor gathered into KnownMessages. Encode fills
 * an empty payload from the attribute's properties where needed, escapes it and prepends the
 * five-byte header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using common.ServicePort.Messages;
using common.Utilities;

namespace common.ServicePort
{
    public class ServicePortCodec
    {
        private IServicePortAttributeRegistry _registry;

        private static readonly Logger Log = new Logger("SPCodec");
        /// <summary>
        /// Maps attributes to message creators. It is filled once by the static constructor and
        /// read by DecodeAckAndPublishMessage, where an entry keyed with MODULE_ID_UNKNOWN serves
        /// an attribute id for any module.
        /// </summary>
        public static readonly ServicePortMessageTypeDictionary KnownMessages = new ServicePortMessageTypeDictionary();

        /// <summary>
        /// Scans only the assemblies already loaded when this type is first used. A registration
        /// method with the wrong signature throws here, which surfaces as a
        /// TypeInitializationException and leaves the codec unusable.
        /// </summary>
        static ServicePortCodec()
        {
            foreach (var currentAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var registrationMethodsTuples = currentAssembly.GetLoadableTypes()
                    .Where(type => typeof (ServicePortMessage).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                    .SelectMany(msgType => msgType.GetMethods().Where(m => m.GetCustomAttributes(typeof(ServicePortRegistrationAttribute), true).Length > 0).Select(mi=>new Tuple<Type, MethodInfo>(msgType, mi)));

                foreach (var tuple in registrationMethodsTuples)
                {
                    var type = tuple.Item1;
                    var method = tuple.Item2;
                    var methodName = method.Name;

                    if (!method.IsStatic || !method.IsPublic)
                    {
                        throw new NotSupportedException("The method marked with ServicePortRegistrationAttribute must be static and public! {0}.{1} is not".SafeStringFormat(type.Name, methodName));
                    }

                    var args = method.GetParameters();
                    if (args.Length != 1 || args[0].ParameterType != typeof(ServicePortMessageTypeDictionary))
                    {
                        throw new NotSupportedException("The method marked with ServicePortRegistrationAttribute must have exactly one argument of type ServicePortMessageTypeDictionary! {0}.{1} has {2} arguments of type {3}".SafeStringFormat(type.Name, methodName, args.Length, string.Join(",", args.Select(a => a.ParameterType.Name))));
                    }

                    method.Invoke(null, new object[] { KnownMessages });
                }
            }

        }

        public ServicePortCodec()
        {
            _registry = ServicePortAttributeRegistry.GetDefaultRegistry();
        }

		/// <summary>
		/// Decodes at most one message per call and removes the bytes it used, so call it again as
		/// bytes arrive. It returns null when the buffer is empty or the leading frame is
		/// incomplete, and an incomplete frame stays in data.
		/// </summary>
		public ServicePortMessage Parse(List<byte> data)
		{
		    //discarding anything until packet start
            var discardingBytes = new List<byte>();
            while (data.Any() && data[0] != ServicePortMessage.StartByte)
		    {
		        discardingBytes.Add(data[0]);
		        data.RemoveAt(0);
		    }

            // Only discarded bytes other than 13 and 10 get logged.
            if (discardingBytes.Any(b => b != 13 && b != 10))
            {
                Log.LogDebug("RX: Discarding Raw:{0} Txt:[{1}]", discardingBytes.AsHexVerbose(), discardingBytes.AsAsciiTextSafe());
            }
		    if (data.Any() == false)
		        return null;

            //If start of frame detected in the middle of a message, handle the data before it as a packet of its own
            if (data.Skip(1).Any(b => b == ServicePortMessage.StartByte))
            {
                var invalidPacketData = new List<byte> { ServicePortMessage.StartByte };
                invalidPacketData.AddRange(data.Skip(1).TakeWhile(b => b != ServicePortMessage.StartByte));
                var invalidPacketSize = invalidPacketData.Count;

                var invalidPacket = CreateMessageFromData(invalidPacketData);
                // invalidPacketData is a copy, so data is trimmed by the whole segment here.
                data.RemoveRange(0, invalidPacketSize);

                if (invalidPacket != null)
                {
                    return invalidPacket;
                }
                else if (discardingBytes.Any())
                {
                    Log.LogDebug("RX: Could not parse:{0} Txt:[{1}]", discardingBytes.AsHexVerbose(), discardingBytes.AsAsciiTextSafe());
                }
            }

            //Data that does not match any message is discarded because we hit max message length and we are starting to lose data anyway if we are here
            //Examples: RAW test Messages (see ServicePortTests.cs) or invalid messages
            if (data.Any() == false)
                return null;

		    return CreateMessageFromData(data);
		}

	    /// <summary>
	    /// Expects the start byte, then object id, attribute id, operation and payload length, then
	    /// the payload. Bytes are removed only after the message is built, so both a null result
	    /// and an exception leave data unchanged.
	    /// </summary>
	    private ServicePortMessage CreateMessageFromData(List<byte> data)
	    {
	        try
	        {
                if (data.Count < 5)
	            {
	                return null;
	            }

	            var dataLength = data[4];
	            // The length counts escaped bytes. With a length of 3 the frame needs 8 bytes, and
	            // 7 bytes return null.
	            if (data.Count < 5 + dataLength)
	            {
	                return null;
	            }

	            var objectId = (eModuleId)data[1];
	            var attributeId = data[2];
	            var operation = (eServicePortOperation)data[3];
	            var packetData = Unescape(data.Skip(5).Take(dataLength));

	            ServicePortMessage msg;
	            // Ack and Publish go through registered creators. Other operations give a log
	            // message for log attribute ids and a generic message otherwise.
	            switch (operation)
	            {
	                case eServicePortOperation.Nack:
	                    msg = new ServicePortNackMessage(objectId, packetData);
	                    break;
	                case eServicePortOperation.Ack:
	                case eServicePortOperation.Publish:
	                    var attr = ServicePortAttributeRegistry.GetAttribute(_registry, objectId, attributeId);
	                    msg = DecodeAckAndPublishMessage(attr, operation, packetData);
	                    break;
	                default:
	                    msg = ServicePortAttribute.IsLogAttribute(attributeId) ? new ServicePortLogMessage(packetData) : new ServicePortMessage(packetData);
	                    break;
	            }

	            msg.ObjectId = objectId;
	            msg.AttributeId = attributeId;
	            msg.Operation = operation;
	            msg.Attribute.UpdateNameAndSchema(_registry);
	            data.RemoveRange(0, 5 + dataLength);
	            return msg;
	        }
            catch (Exception ex)
            {
                throw new ServicePortException("Failed to parse RX data {0}: {1}".SafeStringFormat(data.AsHexString("{1}", ""), ex.Message), ex);
            }
            
	    }

		/// <summary>
		/// Drops each escape byte and bit-inverts the byte after it, so escape followed by 0x5A
		/// gives 0xA5. An escape byte at the very end has no partner and is dropped.
		/// </summary>
		private static List<byte>Unescape(IEnumerable<byte> payLoad)
		{
		    var inList = payLoad as IList<byte> ?? payLoad.ToList();
			var outList = new List<byte>(inList.Count());
			for (int i = 0; i < inList.Count; i++ )
			{
				if (inList[i] == ServicePortMessage.SERVICEPORT_MSG_ESCAPE_NEXT_BYTE)
				{
					if (i < inList.Count - 1)
					{
						i++;
						outList.Add((byte)~inList[i]);
					}
				}
				else
				{
					outList.Add(inList[i]);
				}
			}
			return outList;
		}
	
        /// <summary>
        /// Tries a creator for this exact module and attribute, then one registered under
        /// MODULE_ID_UNKNOWN. If a creator throws, the error is logged and a generic message with
        /// only the payload is returned. With no creator, the generic message keeps attribute and
        /// operation.
        /// </summary>
        private ServicePortMessage DecodeAckAndPublishMessage(ServicePortAttribute attribute, eServicePortOperation operation, List<byte> payLoad)
		{
            try
            {
                ServicePortMessageCreator creator;
                if (KnownMessages.TryGetValue(attribute, out creator))
                {
                    return creator(attribute, operation, payLoad);
                }
                if (KnownMessages.TryGetValue(new ServicePortAttribute(eModuleId.MODULE_ID_UNKNOWN, attribute.AttributeId), out creator))
                {
                    return creator(attribute, operation, payLoad);
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning(String.Format("Failed to create service port message - invalid data or format changed? {0}", ex));
                return new ServicePortMessage(payLoad);
            }

            //Defaulting to generic message for unknown attributes or failures to parse the specific attribute
		    return new ServicePortMessage(attribute, operation, payLoad);
		}

		/// <summary>
		/// Empty msg.Data is filled in place, so the message keeps its payload afterwards and a
		/// second Encode adds nothing more.
		/// </summary>
		public static byte[] Encode(ServicePortMessage msg)
		{
            if (ShouldAddDataFromAttribute(msg))
            {
                msg.Data.AddRange(EncodeAttribute(msg.Attribute, msg.Operation));
            }

			var escCount = msg.Data.Count(NeedsEscape);
			// The byte cast keeps only the low eight bits, so the escaped payload must fit in 255.
			// Example: 3 data bytes with one escape give packetSize 4 and a 9-byte frame.
			int packetSize = msg.Data.Count + escCount;

			var buffer = new List<byte>(6 + packetSize)
			             	{
			             		ServicePortMessage.StartByte,
			             		(byte)msg.ObjectId,
			             		msg.AttributeId,
			             		(byte)msg.Operation,
			             		(byte)packetSize,
			             	};
			if (escCount == 0)
			{
				buffer.AddRange(msg.Data);
			}
			else
			{
				foreach (byte b in msg.Data)
				{
					if (NeedsEscape(b))
					{
						buffer.Add(ServicePortMessage.SERVICEPORT_MSG_ESCAPE_NEXT_BYTE);
						buffer.Add((byte)~b);
						continue;
					}
					buffer.Add(b);
				}
			}
			return buffer.ToArray();
		}

    /// <summary>
    /// Keeping the start byte out of the payload lets Parse treat a later start byte as a new
    /// frame.
    /// </summary>
    private static bool NeedsEscape(byte b)
    {
      return b == ServicePortMessage.SERVICEPORT_MSG_ESCAPE_NEXT_BYTE || b == ServicePortMessage.StartByte;
    }

    /// <summary>
    /// Only an empty payload is filled: always for Write, and for Read only when a read schema
    /// exists.
    /// </summary>
    private static bool ShouldAddDataFromAttribute(ServicePortMessage msg)
    {
        if (msg.Data.Count != 0) return false;

        if(msg.Operation == eServicePortOperation.Write)
            return true;

        if (msg.Operation == eServicePortOperation.Read && !string.IsNullOrEmpty(msg.Attribute.ReadSchema))
            return true;

        return false;
    }

    /// <summary>
    /// Writes the properties for the operation in the order GetProperties yields them and skips
    /// nulls. The first matching type check wins, and unlisted types throw NotSupportedException
    /// naming the property.
    /// </summary>
    private static IEnumerable<byte> EncodeAttribute(ServicePortAttribute attribute, eServicePortOperation operation)
        {
            var data = new List<byte>();

            foreach (var item in attribute.GetProperties(operation))
            {
                if (item.Value == null)
                    continue;

                var asString = item.Value as string;
                if (asString != null)
                {
                    // Each string is written as ASCII plus a zero terminator, and Encoding.ASCII
                    // turns non-ASCII characters into '?'.
                    data.AddRange(Encoding.ASCII.GetBytes(asString));
                    data.Add(0);
                    continue;
                }

                var asByteConvertable = item.Value as IByteConvertable;
                if (asByteConvertable != null)
                {
                    data.AddRange(asByteConvertable.AsBytes());
                    continue;
                }

                var asByteConvertableCollection = item.Value as IEnumerable<IByteConvertable>;
                if (asByteConvertableCollection != null)
                {
                    foreach(var item2 in asByteConvertableCollection)
                        data.AddRange(item2.AsBytes());

                    continue;
                }

                if (item.Value is bool)
                {
                    data.Add(((bool)item.Value) ? (byte)1 : (byte)0);
                    continue;
                }

                var asBytes = item.Value as IEnumerable<byte>;
                if (asBytes != null)
                {
                    data.AddRange(asBytes);
                    continue;
                }

                if (item.Value is float || item.Value is Single)
                {
                    // BitConverter writes the four bytes in the machine's byte order.
                    data.AddRange(BitConverter.GetBytes((Single)item.Value));
                    continue;
                }

                var asSingles = item.Value as IEnumerable<Single>;
                if (asSingles != null)
                {
                    foreach (var single in asSingles)
                        data.AddRange(BitConverter.GetBytes(single));
                    continue;    
                }

                if (item.Value.GetType().IsEnum)
                {
                    // Unboxing needs the exact underlying type. A ushort-backed enum is written as
                    // two bytes, and other enums fall to the catch, which succeeds only for
                    // byte-backed ones.
                    try
                    {
                        data.AddRange(((ushort)item.Value).AsBytes());
                    }
                    catch (InvalidCastException)
                    {
                        data.Add((byte)item.Value);
                    }
                    continue;
                }

                throw new NotSupportedException("Cannot encode '{0}' of type '{1}".SafeStringFormat(item.Key, item.Value.GetType().Name));
            }

            return data;
        }
    }
}
