/*
 * Handles the SysClk attribute, whose payload the generic base decodes as a uint. The public
 * constructor makes an empty read request, and Register wires the private three-argument
 * constructor to incoming frames.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;

    using global::common.Utilities;

    public class ServicePortSysClkMessage : ServicePortSimpleAttributeMessage<uint> {
        public ServicePortSysClkMessage()
            : base(ServicePortAttribute.SysClk) {}

        private ServicePortSysClkMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) {}

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.SysClk, (attr, op, payLoad) => new ServicePortSysClkMessage(attr, op, payLoad));
        }
    }
}
