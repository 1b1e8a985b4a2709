/*
 * Reads or writes the communication gateway type setting as a single payload byte. Values can be
 * given in this type's own enum or in the GSAP enum. GatewayType decodes the byte, and
 * GsapGatewayType maps it back to the GSAP enum. The parameterless constructor builds a Read with
 * no payload, and the typed constructors build a Write.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP;
using common.Utilities;

namespace common.ServicePort.Messages {
    public class ServicePortCommGatewayTypeMessage : ServicePortMessage {
        public ServicePortCommGatewayTypeMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad = null) : base(attribute, operation, payLoad) { }
        public ServicePortCommGatewayTypeMessage(eGatewayType gwType) : base(ServicePortAttribute.CommConfigGatewayType, eServicePortOperation.Write, new[] { (byte)gwType }) { }
        public ServicePortCommGatewayTypeMessage() : base(ServicePortAttribute.CommConfigGatewayType, eServicePortOperation.Read, null) { }
        /// <summary>
        /// NIVIS maps to Nivis; every other GSAP gateway type is stored as Other.
        /// </summary>
        public ServicePortCommGatewayTypeMessage(eGsap.eGatewayType gwType) : this(gwType == eGsap.eGatewayType.NIVIS ? eGatewayType.Nivis : eGatewayType.Other) { }

        public eGatewayType GatewayType {
            get {
                // Throws unless the payload is exactly one byte, so reading this from an empty
                // Read request throws.
                if (Data.Count == 1) {
                    return (eGatewayType)Data[0];
                }

                throw new NotSupportedException($"Do not know what GatewayType is when Data is {Data.AsHexVerbose()}!");
            }
            set {
                // Replaces the whole payload with the single byte.
                Data.Clear();
                Data.Add((byte)value);
            }
        }

        public eGsap.eGatewayType GsapGatewayType {
            get {
                switch (this.GatewayType) {
                    case eGatewayType.Nivis:
                        return eGsap.eGatewayType.NIVIS;
                    case eGatewayType.Other:
                        // Other always comes back as YOKOGAWA, so any other non-NIVIS type given
                        // to the GSAP constructor does not round-trip.
                        return eGsap.eGatewayType.YOKOGAWA;
                    default:
                        // Reached for any byte other than 1 or 2.
                        throw new NotSupportedException($"Do not know what GatewayType '{this.GatewayType}' means!");
                }
            }
        }

        public enum eGatewayType {
            Nivis = 1,
            Other = 2
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.CommConfigGatewayType,
                (attr, op, payLoad) => {
                    return new ServicePortCommGatewayTypeMessage(attr, op, payLoad);
                });
        }
    }
}
