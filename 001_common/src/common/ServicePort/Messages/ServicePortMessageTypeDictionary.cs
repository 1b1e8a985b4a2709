/*
 * Maps each attribute to the creator for its message type.
 */
using System.Collections.Generic;

namespace common.ServicePort.Messages
{
    public class ServicePortMessageTypeDictionary : Dictionary<ServicePortAttribute, ServicePortMessageCreator>
    {
    }
}
