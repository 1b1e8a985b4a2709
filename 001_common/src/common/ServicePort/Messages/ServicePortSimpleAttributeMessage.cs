/*
 * Base for messages whose payload is one value of struct type T. Value decodes it with the As<T>
 * helper on every read, and ParsedPayload exposes it under an empty key.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;

    using global::common.Utilities;

    public abstract class ServicePortSimpleAttributeMessage<T> : ServicePortMessage where T : struct {
        protected ServicePortSimpleAttributeMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) {}
        /// <summary>
        /// Builds a read request with no payload for the given attribute.
        /// </summary>
        protected ServicePortSimpleAttributeMessage(ServicePortAttribute attribute) : base(attribute, eServicePortOperation.Read, null) {}

        public T? Value {
            get {
                // Decoded on each access, so it follows any later change to Data.
                return Data.As<T>();
            }
        }

        public override ObservableDictionary<string, object> ParsedPayload {
            get {
                return new ObservableDictionary<string, object>{
                    {string.Empty, Value}
                };
            }
        }
    }
}
