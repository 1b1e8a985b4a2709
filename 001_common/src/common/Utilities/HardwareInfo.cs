/*
 * Collects a device's identity from service-port messages. Update takes the MAC from any message
 * with a MAC attribute and non-empty data. It takes the serial number and hardware version from an
 * HwId message of exactly four bytes. Each later matching message overwrites the stored values.
 */
using System.Collections.Generic;
using System.Linq;
using common;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.Messages;

namespace common.Utilities {
    public class HardwareInfo {
        public uint8_t[] MAC { get; private set; }
        public string MACasText {
            get {
                if (MAC != null) {
                    return MAC.AsHexString();
                }
                return "Unknown";
            }
        }

        public uint16_t SerialNumber { get; private set; }

        public HwVersion Version { get; private set; }

        public bool MACisFF => MAC.AsHexString().ToLower() == "ffffffffffffffff";

        /// <summary>
        /// The null check runs first, so MACisFF is only evaluated for a non-null MAC. A valid MAC
        /// needs exactly 8 bytes that are not all 0xFF.
        /// </summary>
        public bool HasMAC => (MAC != null && MAC.Length == 8 && !MACisFF);

        public void Update(ServicePortMessage msg) {
            // A MAC message with empty data is ignored, leaving any earlier MAC in place.
            if (msg.Attribute.IsMac() && msg.Data.Any()) {
                MAC = msg.Data.Select(b => new uint8_t(b)).ToArray();
            }
            if (msg.Attribute == ServicePortAttribute.HwId && msg.Data.Count == 4) {
                // The first two of the four bytes form the serial number. Skip(2) passes the last
                // two to HwVersion as major and minor.
                SerialNumber = msg.Data.AsUint16();
                Version = new HwVersion(msg.Data.Skip(2).ToArray());
            }
        }

        public override string ToString() {
            return $"MAC: {MACasText}, SerialNumber: {SerialNumber}, Version: {Version}";
        }

        public class HwVersion {

            public HwVersion(IList<byte> data) {
                Major = data[0];
                Minor = data[1];
            }
            
            public uint8_t Major { get; }
            
            public uint8_t Minor { get; } 

            public char? MajorChar {
                get {
                    // The major number maps to a letter, so 0 gives 'A' and 2 gives 'C'. The value
                    // 0xFF yields null.
                    if (Major != 0xFF) { return (char)('A' + Major); }
                    return null;
                }
            }

            public override string ToString() {
                return $"Major: {Major}, Minor: {Minor}";
            }
        }
    }
}
