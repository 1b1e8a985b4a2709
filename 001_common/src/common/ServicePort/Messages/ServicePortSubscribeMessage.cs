/*
 * Builds UART subscribe or unsubscribe write requests. The payload is a mode byte, 0 to subscribe
 * or 255 to unsubscribe, followed by one object-id byte and one attribute-id byte per attribute.
 * UnsubscribeAllMessage sends only the 255 byte.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;
    using System.Linq;

    public class ServicePortSubscribeMessage : ServicePortMessage {
        public const int SERVICE_PORT_SUBSCRIBE = 0;
        public const int SERVICE_PORT_UNSUBSCRIBE = 255;

        public bool Subscribe { get; private set; }
        public ServicePortAttribute[] Attributes {get; private set; }

        public ServicePortSubscribeMessage(params ServicePortAttribute[] attributes) : this(true, attributes) {}
        public ServicePortSubscribeMessage(bool subscribe, params ServicePortAttribute[] attributes)
            : base(ServicePortAttribute.UartSubscribe, eServicePortOperation.Write, null) {
            Subscribe = subscribe;
            // Example: subscribing to two attributes gives 5 bytes, the 0 followed by two
            // object/attribute pairs.
            Data.Add((byte)(subscribe ? SERVICE_PORT_SUBSCRIBE : SERVICE_PORT_UNSUBSCRIBE));
            // A null list leaves Attributes null and the payload as the mode byte alone.
            if (attributes == null) {
                return;
            }
            Attributes = attributes;
            foreach (var attr in attributes) {
                Data.Add((byte)attr.ObjectId);
                Data.Add(attr.AttributeId);
            }
        }

        public ServicePortSubscribeMessage(bool subscribe, IEnumerable<ServicePortAttribute> attributes) : this(subscribe, attributes.ToArray()) {}
        public ServicePortSubscribeMessage(IEnumerable<ServicePortAttribute> attributes) : this(true, attributes) {}
    }

    public class UnsubscribeAllMessage : ServicePortSubscribeMessage {
        /// <summary>
        /// Null binds to the array overload, the more specific match, so ToArray is never called on
        /// null.
        /// </summary>
        public UnsubscribeAllMessage() : base(false, null) {}
    }
}
