/*
 * Builds a write request with an empty payload for the factory-default attribute. It also
 * registers a creator so that a received message with that attribute is rebuilt as this type from
 * its attribute, operation and payload.
 */
using System.Collections.Generic;
using common.Communication.GSAP;

namespace common.ServicePort.Messages
{
    public class ServicePortCommFactoryDefaultMsg : ServicePortMessage
    {
        private static readonly ServicePortAttribute MyAttribute = ServicePortAttribute.Get("ATTRID_COMM_FACTORYDEFAULT");
        public ServicePortCommFactoryDefaultMsg()
            : base(MyAttribute, eServicePortOperation.Write, null)
        {
        }
        private ServicePortCommFactoryDefaultMsg(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages)
        {
            // Dictionary.Add throws if an equal attribute key is already registered.
            knownMessages.Add(MyAttribute, (attr, op, payLoad) => new ServicePortCommFactoryDefaultMsg(attr, op, payLoad));
        }
    }
}
