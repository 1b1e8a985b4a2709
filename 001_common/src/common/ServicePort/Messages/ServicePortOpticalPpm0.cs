/*
 * Handles the OpticalPpm0 attribute, whose payload the generic base decodes as a single float. The
 * public constructor builds an empty read request, and the private one is reached only through the
 * factory that Register adds to the known-message dictionary.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;

    public class ServicePortOpticalPpm0 : ServicePortSimpleAttributeMessage<float> {
        private ServicePortOpticalPpm0(
            ServicePortAttribute attribute, 
            eServicePortOperation operation,
            IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad) {
        }

        public ServicePortOpticalPpm0() 
            : base(ServicePortAttribute.OpticalPpm0) {
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.OpticalPpm0, (attr, op, payLoad) => new ServicePortOpticalPpm0(attr, op, payLoad));
        }
    }
}
