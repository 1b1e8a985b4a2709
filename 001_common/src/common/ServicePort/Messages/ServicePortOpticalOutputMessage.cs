/*
 * Carries an optical-output attribute message whose payload, when present, is parsed once at
 * construction into an optical_output_t. The text, parsed-payload and diagnostic views all read
 * that parsed object rather than the raw bytes. Register adds a factory for the OpticalOut
 * attribute to the known-message dictionary, and that factory is how incoming frames reach the
 * three-argument constructor.
 */
namespace common.ServicePort.Messages {
    using System.Collections.Generic;
    using System.Linq;

    using global::common.Properties;
    using global::common.ServicePort.sensor;
    using global::common.Utilities;

    public class ServicePortOpticalOutputMessage : ServicePortMessage {
        [UsedImplicitly]
        public ServicePortOpticalOutputMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) {
            // An empty payload, as in a read request, leaves OpticalOutput null, and DataAsText
            // and DiagStatus both handle that.
            if (Data.Any()) {
                int parseIx = 0;
                OpticalOutput = new optical_output_t(Data.ToArray(), ref parseIx);
            }
        }

        /// <summary>
        /// Builds an empty read request; with no payload there is nothing to parse.
        /// </summary>
        public ServicePortOpticalOutputMessage() : base(ServicePortAttribute.OpticalOut, eServicePortOperation.Read, null) {
        }

        public optical_output_t OpticalOutput { get; private set; }

        protected override string DataAsText {
            get {
                if (OpticalOutput == null) {
                    // A read request without data shows as empty text, while any other operation
                    // without data is flagged.
                    return Operation == eServicePortOperation.Read ? string.Empty : "No data";
                }
                return OpticalOutput.ToString();
            }
        }

        public override ObservableDictionary<string, object> ParsedPayload
        {
            get
            {
                // Builds a fresh dictionary on every call with one entry, whose value is null when
                // nothing was parsed.
                return new ObservableDictionary<string, object> {
                    {"OpticalOutput", OpticalOutput}
                };
            }
        }

        [System.Obsolete("Replaced by eGasCalDiag in rev 3.5.1")]
        public eOpticalStatus? DiagStatus
        {
            get
            {
                return OpticalOutput?.DiagStatus;
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.OpticalOut, (attr, op, payLoad) => new ServicePortOpticalOutputMessage(attr, op, payLoad));
        }
    }
}
