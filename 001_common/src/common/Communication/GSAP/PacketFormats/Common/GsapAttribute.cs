/*
 * Identifies a GSAP attribute by byte-sized object id, attribute id and two indexes, plus a string
 * value, and raises a change notification whenever one of them changes. It is built from numbers
 * or parsed from text like "3:5" or "3:5:1:2"; ProcessMany turns a whole "oid_attr_list=" line
 * into several attributes. Text is derived from Value, so a Value change also notifies Text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    public class GsapAttribute : INotifyPropertyChanged
    {
        private byte _objectId;
        private byte _attributeId;
        private byte _index0;
        private byte _index1;
        private string _value;

        public byte ObjectId
        {
            get { return _objectId; }
            set
            {
                if (value == _objectId) return;
                _objectId = value;
                OnPropertyChanged();
            }
        }

        public byte AttributeId
        {
            get { return _attributeId; }
            set
            {
                if (value == _attributeId) return;
                _attributeId = value;
                OnPropertyChanged();
            }
        }

        public byte Index0
        {
            get { return _index0; }
            set
            {
                if (value == _index0) return;
                _index0 = value;
                OnPropertyChanged();
            }
        }

        public byte Index1
        {
            get { return _index1; }
            set
            {
                if (value == _index1) return;
                _index1 = value;
                OnPropertyChanged();
            }
        }

        public string Text
        {
            // Recomputed from Value on every read and never stored.
            get { return Value.AsBytes().AsAsciiTextSafe(); }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // An equal string raises nothing; a new one raises events for both Value and Text.
                if (value == _value)
                    return;
                _value = value;
                OnPropertyChanged();
                OnPropertyChanged("Text");
            }
        }

        public GsapAttribute(byte oid, byte attr, byte ind0 = 0, byte ind1 = 0)
        {
            ObjectId = oid;
            AttributeId = attr;
            Index0 = ind0;
            Index1 = ind1;
        }

        public GsapAttribute(string oidAtrr)
        {
            // The four-part form is tried first because the two-part pattern would also match the
            // start of "3:5:1:2" and lose the indexes.
            if (!ParseAttributeIndexString(oidAtrr) && !ParseAttributeString(oidAtrr))
            {
                throw new System.NotSupportedException(string.Format("Wrong format: {0}", oidAtrr));
            }
        }

        private bool ParseAttributeString(string oidAtrr)
        {
            // Takes the first digits:digits pair anywhere in the string, ignoring text around it;
            // e.g. " 12:7 " gives object 12, attribute 7 and both indexes 0.
            var regex = new Regex(@"(\d+:\d+)");
            var match = regex.Match(oidAtrr);
            if (!match.Success) return false;
            var str = match.Value.Split(':');

            byte oid;
            // TryParse results are not checked, so a number above 255 leaves the field at 0; e.g.
            // "300:7" gives object 0, attribute 7.
            byte.TryParse(str[0].Trim(), out oid);
            byte attr;
            byte.TryParse(str[1].Trim(), out attr);
            ObjectId = oid;
            AttributeId = attr;
            Index0 = 0;
            Index1 = 0;
            return true;
        }

        private bool ParseAttributeIndexString(string oidAtrr)
        {
            // Needs four colon-separated numbers; out-of-range parts likewise become 0.
            var regex = new Regex(@"(\d+):(\d+):(\d+):(\d+)");
            var match = regex.Match(oidAtrr);
            if (match.Success)
            {
                byte oid;
                byte.TryParse(match.Groups[1].Value, out oid);
                byte attr;
                byte.TryParse(match.Groups[2].Value, out attr);
                byte ind0;
                byte.TryParse(match.Groups[3].Value, out ind0);
                byte ind1;
                byte.TryParse(match.Groups[4].Value, out ind1);
                ObjectId = oid;
                AttributeId = attr;
                Index0 = ind0;
                Index1 = ind1;
                return true;
            }
            return false;
        }

        public static List<GsapAttribute> ProcessMany(string text)
        {
            // The match includes the keyword and "=", then groups of two to four numbers with
            // optional commas, and the whole match is split on commas. The first piece still
            // carries the keyword, which the digits:digits search skips; e.g. "oid_attr_list =
            // 3:5, 4:6:1:2" yields two attributes. If the keyword is missing, or a trailing comma
            // leaves an empty piece, a piece without a pair makes the constructor throw
            // NotSupportedException.
            var regex = new Regex(@"oid_attr_list\s*=(\s*(\d+):(\d+):?(\d?):?(\d?)\s*,?\s*)*");
            var attrs = new List<GsapAttribute>();
            foreach (var oidAtrr in regex.Match(text).Value.Split(','))
            {
                attrs.Add(new GsapAttribute(oidAtrr));
            }
            return attrs;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local means a handler removed on another thread after the check cannot
            // cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
