/*
 * Version request and response message. The parameterless constructor makes an empty read request,
 * the data constructor wraps raw bytes with an unknown operation, and Register routes incoming
 * version frames to the private constructor. FirmwareInfo is built from the base class's
 * ParsedPayload on each access, and ByteCount reports that object's size for the ack-content
 * interface. CreateVersionAck351 returns a fixed version Ack built from a hex literal.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;
    using System.Linq;

    using global::common.Utilities;

    public class ServicePortVersionMessage : ServicePortMessage, IServicePortMessageWithAckContent {
        public ServicePortVersionMessage()
            : this(ServicePortAttribute.VersionAttribute, eServicePortOperation.Read, null) {}

        private ServicePortVersionMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad) { }

        /// <summary>
        /// The operation is left as Unkown, for the caller to set.
        /// </summary>
        public ServicePortVersionMessage(IEnumerable<byte> data) : this(ServicePortAttribute.VersionAttribute, eServicePortOperation.Unkown, data) {}

        public FirmwareInfo FirmwareInfo
        {
            get
            {
                // Null when the parsed payload is empty, e.g. for a read request without data;
                // otherwise each call builds a new FirmwareInfo.
                return !ParsedPayload.Any() ? null : new FirmwareInfo(ParsedPayload);
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.VersionAttribute, (attr, op, payLoad) => new ServicePortVersionMessage(attr, op, payLoad));
        }

        #region IPayLoad Members

        public int ByteCount { get { return FirmwareInfo.ByteCount; } }

        /// <summary>
        /// The object initializer sets Operation to Ack after the data constructor has set it to
        /// Unkown, so the result looks like a received acknowledgement.
        /// </summary>
        public static ServicePortMessage CreateVersionAck351() {
            return
                new ServicePortVersionMessage(
                        "475330312053494C322D475330312D332E352E312E302D66353433356337204275696C6420323031372D31312D31355430383A3433000000000000000000000054A301004D7E774A4753303120426F6F746C6F6164657220332E302E302D6D61737465722D333800000000000000000000000000000000000000000000000000000000000000000003050100".AsBytes())
                    {
                        Operation = eServicePortOperation.Ack
                    };
        }

        #endregion
    }
}
