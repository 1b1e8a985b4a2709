/*
 * Builds a read request for receive diagnostics with an empty payload. It also registers a creator
 * so that received messages with the ATTRID_COMM_RX_DIAG attribute are rebuilt as this type.
 */
using System.Collections.Generic;
using common.Communication.GSAP;

namespace common.ServicePort.Messages
{
    public class ServicePortCommRxStatus : ServicePortMessage
    {
        public ServicePortCommRxStatus()
            : base(ServicePortAttribute.RXdiag, eServicePortOperation.Read, null)
        {            
        }
        private ServicePortCommRxStatus(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages)
        {
            // Add throws if an equal attribute key is already present.
            knownMessages.Add(ServicePortAttribute.Get("ATTRID_COMM_RX_DIAG"), (attr, op, payLoad) => new ServicePortCommRxStatus(attr, op, payLoad));
        }
    }
}
