using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using common.Properties;
using common.Utilities;

namespace common.ServicePort
{
    /// <summary>
    /// Class for handling 'C' enums.
    /// </summary>
    public class enum_t : IByteConvertable
    {
        readonly string _name;
        readonly Dictionary<GsEnum, string> _values;
        /// <summary>
        /// Changes to 1 when every value fits in a byte; this decides how many bytes SetValue
        /// reads.
        /// </summary>
        readonly int _dataSize = 2; // normally 16 bit

        /// <summary>
        /// Process-wide registry keyed by enum name. Re-registering a name replaces the earlier
        /// definition.
        /// </summary>
        private static readonly Dictionary<string, enum_t> KnownEnums = new Dictionary<string, enum_t>();

        /// <summary>
        /// Initializes a new instance of the <see cref="enum_t"/> class. Hidden because we only want to use <see cref="GetEnum"/>.
        /// </summary>
        enum_t()
        {
            _values = new Dictionary<GsEnum, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="enum_t"/> class for a specific name and values. Hidden because we only want to use <see cref="GetEnum"/>.
        /// </summary>
        /// <param name="name">The name of the enum.</param>
        /// <param name="valuesString">A string containing the values/entries of the enum.</param>
        /// <exception cref="System.ArgumentException">
        /// Invalid value string - can not relate value to SafeEnum
        /// or
        /// No enums parsed from input string
        /// </exception>
        private enum_t(string name, string valuesString) : this()
        {
            _name = name;
            valuesString = DataParser.RemoveComments(valuesString);
            // First pass: entries assigned SAFE_ names map onto SafeEnum. An unknown SAFE_ name
            // throws. If any are found, the numeric passes are skipped.
            foreach (Match match in Regex.Matches(valuesString, @"\s+([\w\d_]+)\s*=\s*(SAFE_[\w\d_]+)")) // SafeEnums
            {
                var valSafe = (SafeEnum) 0;
                if (Enum.TryParse(match.Groups[2].Value, out valSafe))
                    _values.Add(new GsEnum(valSafe, match.Groups[1].Value, name), match.Groups[1].Value);
                else
                    throw new ArgumentException("Cannot convert {0} to a safe enum".SafeStringFormat(match.Groups[2].Value));
            }
            if (Values.Any())
                return;
            var lastUsedValue = UInt16.MinValue;
            // Second pass: explicit decimal or 0x-hex values, which must fit in UInt16; for
            // example, 70000 throws. The largest value is kept for the sequential pass.
            foreach (Match match in Regex.Matches(valuesString, @"\s+([\w\d_]+)\s*=\s*(0x[0-9A-Fa-f]+|\d+)")) // Values explicitly set in code
            {
                var val = (UInt16) 0;
                var hexStringValue = match.Groups[2].Value;
                var style = NumberStyles.Integer;
                if (hexStringValue.StartsWith("0x"))
                {
                    hexStringValue = hexStringValue.Substring(2);
                    style = NumberStyles.HexNumber;
                }
                if (UInt16.TryParse(hexStringValue, style, CultureInfo.InvariantCulture, out val))
                {
                    _values.Add(new GsEnum(val, match.Groups[1].Value, name, dataSize: 1), match.Groups[1].Value);
                    if (val > lastUsedValue)
                        lastUsedValue = val;
                }
                else
                    throw new ArgumentException("Cannot convert '{0}' to an integer".SafeStringFormat(match.Groups[2].Value));
            }
            var hasExplicitValues = Values.Any();
            var nextValue = lastUsedValue;

            // Third pass: lines holding only a name and an optional comma. After explicit values,
            // they continue from the largest one, so A = 5 followed by B, C gives 6, 7. Otherwise
            // they are numbered by position: 0, 1, 2.
            foreach (Match match in Regex.Matches(valuesString, @"^\s*([\w\d_]+)\s*,?\s*$", RegexOptions.Multiline)) // Sequential numbers
            {
                if (hasExplicitValues)
                    nextValue++;
                else
                    nextValue = (UInt16) _values.Count;
                _values.Add(new GsEnum(nextValue, match.Groups[1].Value, name, dataSize: 1), match.Groups[1].Value);
                if (nextValue > lastUsedValue)
                    lastUsedValue = nextValue;
            }
            // A definition body yielding no entries is rejected here.
            if (!Values.Any())
                throw new ArgumentException($"Failed to parse enum values from {valuesString}");
            // A maximum of 255 gives one wire byte; a maximum of 300 keeps two.
            if (_values.Keys.Max(v => (UInt16)v) <= Byte.MaxValue)
                _dataSize = 1;

        }
        /// <summary>
        /// Gets the values this enum may be set to.
        /// </summary>
        /// <value>The values.</value>
        public IEnumerable<GsEnum> Values { get { return _values.Keys; } }
        
        /// <summary>
        /// Gets the enum handler for a given name.
        /// </summary>
        /// <param name="nameOfEnum">The name of enum desired.</param>
        /// <returns>The 'enum_t' instance corresponding to the name or throws an 'KeyNotFoundException' if name is unknown.</returns>
        public static enum_t GetEnum(string nameOfEnum)
        {
            // Throws KeyNotFoundException for names never passed to RegisterEnum.
            return KnownEnums[nameOfEnum];
        }

        /// <summary>
        /// Registers the enum definition by a given name.
        /// </summary>
        /// <param name="typeDef">The definition of the enum.</param>
        public static void RegisterEnum(string typeDef)
        {
            // Every "typedef enum {...} name" block in the text is registered, so one call can
            // register several enums.
            foreach (Match matchNames in Regex.Matches(typeDef, @"typedef\s+enum\s+\{([^}]*)\}\s+([\w\d_]+)", RegexOptions.Singleline))
            {
                var nameOfThisEnum = matchNames.Groups[2].Value;
                var enumToAdd = new enum_t(nameOfThisEnum, matchNames.Groups[1].Value);
                if (KnownEnums.ContainsKey(nameOfThisEnum))
                    KnownEnums[nameOfThisEnum] = enumToAdd;
                else
                    KnownEnums.Add(nameOfThisEnum, enumToAdd);
            }
        }

        public static void ResetKnownEnums()
        {
            KnownEnums.Clear();
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <value>The current value.</value>
        public GsEnum Value { get; private set; }

        /// <summary>
        /// Sets the current value according to a byte string (supposedly from the Safe).
        /// </summary>
        /// <param name="data">The byte array representing the value.</param>
        /// <returns>this</returns>
        public enum_t SetValue(IEnumerable<byte> data, ref int payloadIx)
        {
            if (data != null)
            {
                // Post-increment skips to the current byte, then advances payloadIx by one.
                // Two-byte enums advance through AsUint16.
                var val = _dataSize == 1 ? data.Skip(payloadIx++).First() : data.AsUint16(ref payloadIx);
                // Values not in the definition still yield a GsEnum, with a null name, so the raw
                // number is kept.
                Value = _values.Keys.FirstOrDefault(e => e.Value == val) ?? new GsEnum(val, null, _name, _dataSize);
            }
            else
                Value = null;
            return this;
        }

        public enum_t SetValue(SafeEnum? value)
        {
            Value = value.HasValue ? (GsEnum)value.Value : null;
            return this;
        }

        public GsEnum GetValue(string valueAsString)
        {
            // Single throws when no entry, or more than one, has this name.
            return Values.Single(enu => enu.Name == valueAsString);
        }
        /// <summary>
        /// Implicit conversion of an enum value to its corresponding byte array representation.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        // ReSharper disable once CodeAnnotationAnalyzer
        public static implicit operator byte[]([NotNull] enum_t value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return (byte[]) value.Value;
        }
        public override string ToString()
        {
            return Value?.ToString() ?? "Unknown";
        }

        public byte[] AsBytes()
        {
            return (byte[]) this;
        }
    }
}
