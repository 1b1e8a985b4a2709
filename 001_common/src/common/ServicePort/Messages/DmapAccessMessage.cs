/*
 * Builds and decodes service-port messages that carry a DMAP access request on the communication
 * module's DMAP access attribute. A caller fills a DmapAccessMessageParams object, which raises
 * change notifications for binding, and passes it to the public constructor; that constructor
 * serializes it into Data as a Write. Received messages come back through the factory that
 * Register adds to the known-message dictionary, and that factory calls the private constructor.
 * The attribute is looked up once into a static field, which construction, validation and
 * registration all share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Properties;
using common.Communication.ISA100.Generic;
using common.ServicePort.common;

namespace common.ServicePort.Messages {
    public class DmapAccessMessage : ServicePortMessage {
        /// <summary>
        /// Resolved once; both constructors and Register pass or compare against this same
        /// instance.
        /// </summary>
        private static readonly ServicePortAttribute DmapAccessAttribute = eModuleId.MODULE_ID_COMMUNICATION.Get("ATTRID_COMM_DMAP_ACCESS");
        /// <summary>
        /// The base always receives the static attribute, and the check then rejects a factory call
        /// made with any other attribute, so the message fails at construction instead of carrying
        /// the wrong label.
        /// </summary>
        private DmapAccessMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(DmapAccessAttribute, operation, payLoad) {
            if (attribute != DmapAccessAttribute) {
                throw new ArgumentOutOfRangeException(nameof(attribute), attribute, "Cannot create a DmapAccessMessage from this attribute");
            }
        }

        public DmapAccessMessage(DmapAccessMessageParams dmapAccessMessageParams) : base(DmapAccessAttribute, eServicePortOperation.Write, null) {
            // If any of the four ids is unset, the message is still created, but with an empty
            // payload.
            if (!dmapAccessMessageParams.IsValid) {
                return;
            }
            // Payload layout is service type, source object id, destination object id, attribute
            // or method id, then the argument bytes in order; for example Read from object 1 to
            // object 2, attribute 5, with no arguments gives four bytes: the Read value, 1, 2, 5.
            Data.Add((byte)dmapAccessMessageParams.ServiceType.Value);
            Data.Add(dmapAccessMessageParams.SrcObjId.Value);
            Data.Add(dmapAccessMessageParams.DestObjId.Value);
            Data.Add(dmapAccessMessageParams.AttributeOrMethodId.Value);

            // Arguments are optional and not part of IsValid; null adds nothing.
            if (dmapAccessMessageParams.Arguments != null) {
                Data.AddRange(dmapAccessMessageParams.Arguments.Select(u => (byte)u));
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(DmapAccessAttribute,
                (attr, op, payLoad) => {
                    return new DmapAccessMessage(attr, op, payLoad);
                });
        }


        public class DmapAccessMessageParams : System.ComponentModel.INotifyPropertyChanged {
            private aslServiceType? _serviceType;
            private byte? _srcObjId;
            private byte? _destObjId;
            private byte? _attributeOrMethodId;

            public bool IsValid => this.ServiceType != null && this.SrcObjId != null && this.DestObjId != null && this.AttributeOrMethodId != null;
            /// <summary>
            /// Caption for the fourth id: Read and Write address an attribute, Execute a method, no
            /// service type gives a combined caption, and any other service type falls back to
            /// naming the byte's position.
            /// </summary>
            public string AttributeOrMethodIdLabel {
                get {
                    switch (this.ServiceType) {
                        case aslServiceType.Read:
                        case aslServiceType.Write:
                            return "Attribute ID:";
                        case aslServiceType.Execute:
                            return "Method ID:";
                    }
                    if (ServiceType == null) {
                        return "Attr/Method ID:";
                    }

                    return "byte 3 in DMAP access:";
                }
            }

            public aslServiceType? ServiceType {
                get { return this._serviceType; }
                set {
                    if (value == _serviceType) return;
                    this._serviceType = value;
                    this.OnPropertyChanged();
                    // IsValid and the label both depend on this property, so bound views are told
                    // to re-read them too.
                    this.OnPropertyChanged(nameof(IsValid));
                    this.OnPropertyChanged(nameof(AttributeOrMethodIdLabel));
                }
            }

            public byte? SrcObjId {
                get { return this._srcObjId; }
                set {
                    if (value == _srcObjId) return;
                    this._srcObjId = value;
                    this.OnPropertyChanged();
                    this.OnPropertyChanged(nameof(IsValid));
                }
            }
            public byte? DestObjId {
                get { return this._destObjId; }
                set {
                    if (value == _destObjId) return;
                    this._destObjId = value;
                    this.OnPropertyChanged();
                    this.OnPropertyChanged(nameof(IsValid));
                }
            }
            public byte? AttributeOrMethodId {
                get { return this._attributeOrMethodId; }
                set {
                    if (value == _attributeOrMethodId) return;
                    this._attributeOrMethodId = value;
                    this.OnPropertyChanged();
                    this.OnPropertyChanged(nameof(IsValid));
                }
            }
            /// <summary>
            /// Plain auto-property: changing it raises no PropertyChanged and does not affect
            /// IsValid.
            /// </summary>
            public uint8_t[] Arguments { get; set; }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
                // Copied to a local so that a handler removed between the null check and the call
                // is not invoked as null.
                var handler = PropertyChanged;
                if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
