/*
 * Requests and carries a device MAC address. Create and the version constructor build a Read on
 * the attribute that GetMac picks for the given version. Register routes both the Mac and the
 * Mac34 attribute to this type, so either reply decodes through MAC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages {
    public class ServicePortMacMessage : ServicePortMessage {
        public static ServicePortMacMessage Create(Version version = null) {
            return new ServicePortMacMessage(version);
        }
        public ServicePortMacMessage(Version version) : this(ServicePortAttribute.GetMac(version), eServicePortOperation.Read, null) { }
        public ServicePortMacMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) { }
        public ServicePortMacMessage(IEnumerable<byte> data) : this(ServicePortAttribute.Mac, eServicePortOperation.Unkown, data) { }

        public uint8_t[] MAC {
            get {
                // Converts the whole payload, whatever its length.
                return this.Data.AsUint8Array();
            }
            set {
                // Replaces the payload; a null value leaves it empty.
                Data.Clear();
                if (value != null) {
                    this.Data.AddRange(value.Select(b => (byte)b));
                }
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.Mac,
                (attr, op, payLoad) => {
                    return new ServicePortMacMessage(attr, op, payLoad);
                });
            knownMessages.Add(ServicePortAttribute.Mac34,
                (attr, op, payLoad) => {
                    return new ServicePortMacMessage(attr, op, payLoad);
                });
        }
    }
}
