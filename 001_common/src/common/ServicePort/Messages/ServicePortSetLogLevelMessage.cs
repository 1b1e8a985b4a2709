/*
 * Builds a write request that sets one module's log level, carrying the level as the single
 * payload byte.
 */
namespace common.ServicePort.Messages {
    using System.Linq;

    using global::common.Utilities;

    public class ServicePortSetLogLevelMessage : ServicePortMessage {
        /// <summary>
        /// Uses the parameterless base and sets object id, attribute id and operation itself; the
        /// object id is the module whose level changes.
        /// </summary>
        public ServicePortSetLogLevelMessage(eModuleId moduleId, eLogLevel logLevel) : base() {
            ObjectId = moduleId;
            AttributeId = ServicePortAttribute.Get("SERVICEPORT_ATTRID_LOGLEVEL").AttributeId;
            Operation = eServicePortOperation.Write;
            Data.Add((byte)logLevel);
        }

        public eLogLevel? LogLevel {
            get {
                // Null for an empty payload; otherwise the first byte cast to eLogLevel without a
                // range check.
                return !Data.Any() ? (eLogLevel?)null : (eLogLevel)Data[0];
            }
        }

        public override ObservableDictionary<string, object> ParsedPayload {
            get {
                return new ObservableDictionary<string, object>{{"LogLevel", (eLogLevel)Data[0]}};
            }
        }
    }
}
