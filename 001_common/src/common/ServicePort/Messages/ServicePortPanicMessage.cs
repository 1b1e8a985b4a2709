/*
 * Decodes a panic report: the first payload byte is the module id, and the next two bytes form a
 * 16-bit line number. The parameterless constructor builds a Read request, and the other
 * constructor rejects any attribute except Panic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.Messages {
    public class ServicePortPanicMessage : ServicePortMessage {
        public ServicePortPanicMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) {
            if (Attribute != ServicePortAttribute.Panic) {
                throw new NotSupportedException($"Created {this.GetType()} for {attribute}");
            }
        }

        public ServicePortPanicMessage() : this(ServicePortAttribute.Panic, eServicePortOperation.Read, null) { }

        public eModuleId? Module => Data.Any() ? (eModuleId?)Data[0] : null;
        /// <summary>
        /// Needs at least three bytes: the module id plus both line bytes.
        /// </summary>
        public int? Line => Data?.Count > 2 ? (int)Data.Skip(1 /* past the module id */).AsUint16() : (int?) null;
        /// <summary>
        /// Missing values print as empty text, giving "Panic from @".
        /// </summary>
        protected override string DataAsText => $"Panic from {this.Module}@{this.Line}";

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary dict) {
            dict.Add(ServicePortAttribute.Panic,
                (attr, op, payLoad) => {
                    return new ServicePortPanicMessage(attr, op, payLoad);
                });
        }
    }
}
