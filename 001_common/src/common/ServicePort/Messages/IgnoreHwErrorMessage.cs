/*
 * Sends a Write on the ignore-hardware-error attribute. Its payload is a 16-bit mask of eHwErr
 * flags, and received payloads of that size are shown as flag names. Register lets the message
 * dictionary build this type for incoming messages with that attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.Messages {
    public class IgnoreHwErrorMessage : ServicePortMessage {
        public IgnoreHwErrorMessage(eHwErr errorsToIgnore) : base(ServicePortAttribute.IgnoreHwError, eServicePortOperation.Write, null) {
            // Any combination of flags can be ORed into errorsToIgnore; the cast keeps the full
            // 16-bit value.
            AddUInt16((ushort)errorsToIgnore);
        }
        private IgnoreHwErrorMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad) : base(attribute, operation, payLoad) { }
 
        /// <summary>
        /// Only a two-byte payload is decoded as flags; any other length uses the base formatting.
        /// </summary>
        protected override string DataAsText => Data.Count() == 2 ? ((eHwErr) Data.AsUint16()).ToString() : base.DataAsText;

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages) {
            knownMessages.Add(ServicePortAttribute.IgnoreHwError,
                (attr, op, payLoad) => {
                    return new IgnoreHwErrorMessage(attr, op, payLoad);
                });
        }


        [Flags]
        public enum eHwErr : ushort {
            HWERR = 0x8000,	/**< This MUST be the first element in #eHwErr, its bits are used to signal overall error-state. */
            HWERR_ADC_REF1250_OOR = 0x8001,
            HWERR_ADC_REF2048_OOR = 0x8002,
            HWERR_3V_VDD_OOR = 0x8004,
            HWERR_3V_LN_OOR = 0x8008,
            HWERR_IHEATER_OOR = 0x8010,
            HWERR_BATMON_VBAT_TOO_HIGH = 0x8020,
            /// <summary>
            /// Unlike the entries above, this one and the later entries do not include the 0x8000
            /// bit.
            /// </summary>
            HWERR_BATMON_EOL_WARNING = 0x0040,
            HWERR_BATMON_BATT_EOL = 0x0080,
            HWERR_TDC_CLOCK_FAILED = 0x8100,
            HWERR_NO_ACCU_EE = 0x0200, //!< Could not read MAC
            HWERR_RD_WR_STC3100 = 0x0400,  //!< Could not commmunicate with STC3100
            HWERR_WR_ACCU_EE = 0x0800,
        };
    }
}
