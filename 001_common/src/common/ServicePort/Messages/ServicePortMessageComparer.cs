/*
 * Equality comparer that defers to the messages' own Equals and GetHashCode; a null first argument
 * is never equal to anything.
 */
using System.Collections.Generic;

namespace common.ServicePort.Messages {
    public class ServicePortMessageComparer : IEqualityComparer<ServicePortMessage> {
        public bool Equals(ServicePortMessage x, ServicePortMessage y) {
            return x?.Equals(y) ?? false;
        }

        public int GetHashCode(ServicePortMessage obj) {
            return obj.GetHashCode();
        }
    }
}
