/*
 * Factory signature that builds a ServicePortMessage from an attribute, an operation and a
 * payload.
 */
using System.Collections.Generic;

namespace common.ServicePort.Messages
{
    public delegate ServicePortMessage ServicePortMessageCreator(ServicePortAttribute attribute, 
        eServicePortOperation operation, 
        IEnumerable<byte> payLoad);
}
