/*
 * Obsolete message for the attribute looked up by the name SENSOR_ATTRID_INTERNALS; it keeps the
 * payload as raw bytes and parses nothing. Register still adds a factory, so incoming frames for
 * that attribute become this type.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;

    using global::common.Properties;
    using global::common.ServicePort.sensor;

    [System.Obsolete("Use ServicePortSensorOutputMessage instead")]
    public class ServicePortSensorInternalsMessage : ServicePortMessage {
        [UsedImplicitly]
        public ServicePortSensorInternalsMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad) { }
            
        public ServicePortSensorInternalsMessage()
            : base(MyAttribute, eServicePortOperation.Read, null) {
            Operation = eServicePortOperation.Read;
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(MyAttribute, (attr, op, payLoad) => new ServicePortSensorInternalsMessage(attr, op, payLoad));
        }

        /// <summary>
        /// Static field initializers run before any constructor or static method of the class, so
        /// this lookup has finished before the parameterless constructor or Register reads it.
        /// </summary>
        private static readonly ServicePortAttribute MyAttribute = ServicePortAttribute.Get("SENSOR_ATTRID_INTERNALS");
    }
}
