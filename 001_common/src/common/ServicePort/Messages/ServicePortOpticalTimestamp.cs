namespace common.ServicePort.Messages {
    using System.Collections.Generic;

    /// <summary>
    /// Handles the OpticalTimestamp attribute, whose payload the generic base decodes as a uint.
    /// The public constructor makes an empty read request, and Register maps incoming frames for
    /// that attribute to the private three-argument constructor.
    /// </summary>
    public class ServicePortOpticalTimestamp : ServicePortSimpleAttributeMessage<uint> {
        private ServicePortOpticalTimestamp(
            ServicePortAttribute attribute,
            eServicePortOperation operation,
            IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad) {
        }

        public ServicePortOpticalTimestamp()
            : base(ServicePortAttribute.OpticalTimestamp) {
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.OpticalTimestamp, (attr, op, payLoad) => new ServicePortOpticalTimestamp(attr, op, payLoad));
        }
    }
}
