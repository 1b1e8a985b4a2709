/*
 * Known service port attributes, a minimum System.Version, and attribute lookup per subsystem.
 */
using System.Collections.Generic;

namespace common.ServicePort
{
    public interface IServicePortAttributeRegistry
    {
        HashSet<ServicePortAttribute> KnownAttributes { get; }
        System.Version MinVersion { get; }
        IEnumerable<ServicePortAttribute> SubsystemAttributes(string subsystem);
    }
}
