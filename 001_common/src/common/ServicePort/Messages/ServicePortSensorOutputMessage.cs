/*
 * Carries a sensor-output attribute message whose payload, when present, is parsed once at
 * construction into a sensor_output_t. Text, parsed-payload and diagnostic views read that object,
 * and each falls back to empty, null or a short notice when nothing was parsed. Register maps the
 * SensorOutput attribute to the three-argument constructor so received frames arrive already
 * parsed.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;
    using System.Linq;

    using global::common.Properties;
    using global::common.ServicePort.sensor;
    using global::common.Utilities;

    public class ServicePortSensorOutputMessage : ServicePortMessage {
        [UsedImplicitly]
        public ServicePortSensorOutputMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) {
            // An empty payload, such as the parameterless read request, leaves SensorOutput null.
            if (Data.Any()) {
                int parseIx = 0;
                SensorOutput = new sensor_output_t(Data.ToArray(), ref parseIx);
            }
        }

        public ServicePortSensorOutputMessage() : base(ServicePortAttribute.Get("SENSOR_ATTRID_OUTPUT"), eServicePortOperation.Read, null) {
        }

        /// <summary>
        /// The setter only replaces the parsed object; Data keeps the bytes it was built from.
        /// </summary>
        public sensor_output_t SensorOutput { get; set; }

        protected override string DataAsText {
            get {
                if (SensorOutput == null) {
                    return (Operation == eServicePortOperation.Read) ? string.Empty : "No sensor data";
                }
                return SensorOutput.ToString();
            }
        }

        public override ObservableDictionary<string, object> ParsedPayload {
            get {
                // Falls back to an empty dictionary, so callers never get null, e.g. for a read
                // request with no payload.
                return SensorOutput?.Properties ?? new ObservableDictionary<string, object>();
            }
        }

        public eWciDiag? DiagStatus
        {
            get
            {
                // Null whenever nothing was parsed.
                return SensorOutput?.DiagStatus;
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.SensorOutput, (attr, op, payLoad) => new ServicePortSensorOutputMessage(attr, op, payLoad));
        }
    }
}
