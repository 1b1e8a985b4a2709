/*
 * Models one event-log record: 32-bit id and time, single bytes for level, source module and code,
 * a fixed 20-byte data area and a checksum byte. The byte constructor and AsBytes read and write
 * these fields in the same order, and the read-only properties interpret them, treating code 0xff
 * as a panic whose data holds a line number. Equality and hashing both use id, time, level, src,
 * code and chksum.
 */
namespace common.ServicePort.common {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using global::common.Properties;
    using global::common.Utilities;

    [UsedImplicitly]
    public class eventlog_record_t : IEquatable<eventlog_record_t> {

        /// <summary>
        /// Fixed width of the data area; parsing always advances this many bytes, and the default
        /// constructor fills it with zeros.
        /// </summary>
        public const int EVENTLOG_DATA_SIZE = 20;

        public uint32_t id = 0;
        public uint32_t time = 0;
        public uint8_t level = 0;
        public uint8_t src = 0;
        public uint8_t code = 0;
        /// <summary>
        /// The reference is set once, by a constructor, but its elements can still change.
        /// </summary>
        public readonly uint8_t[] data;
        public uint8_t chksum = 0;

        public bool Equals(eventlog_record_t other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            return Equals(id, other.id) && Equals(time, other.time) && Equals(level, other.level) && Equals(src, other.src) && Equals(code, other.code) && Equals(chksum, other.chksum);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            if (obj.GetType() != GetType()) {
                return false;
            }
            return Equals((eventlog_record_t)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Folds in the same six fields Equals compares, multiplying by 397 between steps,
                // so equal records hash alike; unchecked lets the multiply wrap.
                var hashCode = (id!=null ? id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (time!=null ? time.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (level!=null ? level.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (src!=null ? src.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (code!=null ? code.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (chksum!=null ? chksum.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(eventlog_record_t left, eventlog_record_t right) {
            return Equals(left, right);
        }

        public static bool operator !=(eventlog_record_t left, eventlog_record_t right) {
            return !Equals(left, right);
        }

        public uint Id {
            get {
                return id;
            }
        }
        public uint Time {
            get {
                return time;
            }
        }
        public eModuleId ModuleId {
            get {
                return (eModuleId)src.Value;
            }
        }
        public int Code {
            get {
                return (byte)code;
            }
        }
        public int? Line {
            get {
                // Only panic records carry a line number, read as a 16-bit integer from the start
                // of the data area; other records give null.
                return !IsPanic ? (int?)null : data.AsInt16();
            }
        }
        public bool IsPanic {
            get {
                return code == 0xff;
            }
        }
        public int Level { get {
            return (byte)level;
        } }
        public string LevelText {
            get {
                // Levels 0 to 5 map to fixed names; any other byte gives the unknown text with the
                // level inserted.
                switch ((byte)level) {
                case 0: return "EVENTLOG_LL_NONE";
                case 1: return "EVENTLOG_LL_PANIC";
                case 2: return "EVENTLOG_LL_ERROR";
                case 3: return "EVENTLOG_LL_WARNING";
                case 4: return "EVENTLOG_LL_INFO";
                case 5: return "EVENTLOG_LL_DEBUG";
                default: return "EVENTLOG_LL_UNKNOWN({0})".SafeStringFormat(level);
                }
            }
        }

        public string DataAsText {
            get {
                // Decodes the data area as ASCII up to the first zero byte, so a zero-terminated
                // string yields just its text.
                return Encoding.ASCII.GetString(data.TakeWhile(ui8 => ui8 != 0).Select(ui8 => unchecked((byte)ui8)).ToArray());
            }
        }

        public string Data {
            get {
                return data.AsHexString();
            }
        }

        public eventlog_record_t() {
            // Gives a record built without bytes a full 20-byte zero data area, so Line,
            // DataAsText and AsBytes still work.
            data = Enumerable.Repeat((uint8_t)0, EVENTLOG_DATA_SIZE).ToArray();
        }

        public eventlog_record_t(IEnumerable<byte> bytes) {
            int parseIx = 0;
            // Reuses a byte array as is, otherwise copies the sequence once.
            var xBytes = (bytes as byte[]) ?? bytes.ToArray();
            id = xBytes.AsUint32(ref parseIx);
            time = xBytes.AsUint32(ref parseIx);
            // After the two 4-byte values, level, src and code sit at offsets 8, 9 and 10, and
            // data starts at 11.
            level = xBytes[parseIx++];
            src = xBytes[parseIx++];
            code = xBytes[parseIx++];
            data = xBytes.Skip(parseIx).Take(EVENTLOG_DATA_SIZE).Select(b => (uint8_t)b).ToArray();
            // The index moves a full 20 bytes even if fewer were taken, so chksum is read at
            // offset 31; a shorter buffer throws there.
            parseIx += EVENTLOG_DATA_SIZE;
            chksum = xBytes[parseIx];
        }

        public byte[] AsBytes() {
            var retVal = new List<byte>();
            retVal.AddRange(id.AsBytes());
            retVal.AddRange(time.AsBytes());
            retVal.Add((byte)level);
            retVal.Add((byte)src);
            retVal.Add((byte)code);
            // Writes the data area at whatever length it has, 20 whenever the input held that many
            // bytes.
            retVal.AddRange(data.Select(ui8 => (byte)ui8));
            retVal.Add((byte)chksum);
            return retVal.ToArray();
        }

        public override string ToString() {
            // Panic records show the line number; others show the data as hex followed by its
            // ASCII text in quotes.
            return string.Format("Record{0}@{1},{2}:Code={3}:{4}", id.Value, time.Value, (eModuleId)(byte)src, code,
                                 IsPanic ? 
                                 "PANIC@Line" + Line :
                                 "Data=[" + data.AsHexString() + "]\"" + DataAsText + "\"");
        }

    }
}
