using common.ServicePort.common;
using common.ServicePort.sensor;
using common.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using common.Properties;

namespace common.ServicePort
{
    /// <summary>
    /// Perform the parsing of a line of text from a C/C++ header.
    /// Basicially, we are looking for lines with variable declarations on the form
    /// <Type> <variableName>[]; // (an array with a statically unknown amount of elements
    /// <Type> <variableName>[Size]; // (an array with a statically known amount of elements Size
    /// <Type> *<variableName>; // (a pointer type variable; this must be a struct and we will <b>probably</b> mis-interpret this
    /// </summary>
    public class DataParser
    {
        /// <summary>
        /// These are the basic data types and how to deserialize them (and serialize them?).
        /// We could also add support for structs by implementing classes that hold the the (mis-)interpetations of
        /// the structs.
        /// </summary>
        private static readonly Dictionary<string, ParseBytes> KnownParsers = new Dictionary<string,ParseBytes>
            {
                { "char[]", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) =>
                    new ParseResult(
                        pr =>
                        { 
                            // Parsers get the index by value, so this local copy only measures how
                            // far the text read moved. The caller advances by SizeOfParsedValue.
                            var ix = payloadIx;
                            pr.ParsedValue = data == null ? "" : data.AsAsciiText(ref payloadIx); 
                            // With a declared size such as char[16], all 16 bytes count as
                            // consumed, whatever length the text had. Without one, the consumed
                            // length is what the text read advanced. With null data and no size,
                            // that is 0.
                            pr.SizeOfParsedValue = elementCount ?? payloadIx - ix;
                        })
                },
                { "int8_t",             (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new int8_t(data, ref payloadIx), 1) },
                { "int8_t[]",           (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(pr =>
                {
                    var ix = payloadIx;
                    pr.ParsedValue = int8_t.Parse(ref payloadIx, data, true, elementCount);
                    // The consumed size is how far int8_t.Parse moved the local index.
                    pr.SizeOfParsedValue = payloadIx - ix;
                })},
                { "uint8_t",            (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new uint8_t(data, ref payloadIx), 1) },
                { "uint8_t[]",         (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(pr =>
                {
                    var ix = payloadIx;
                    pr.ParsedValue = uint8_t.Parse(ref payloadIx, data, true, elementCount);
                    // The consumed size is how far uint8_t.Parse moved the local index.
                    pr.SizeOfParsedValue = payloadIx - ix;
                })},
                { "uint16_t",           (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new uint16_t(data, ref payloadIx), 2) },
                { "void*",              (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new uint16_t(data, ref payloadIx), 2) },
                { "uint16_t[]",         (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(pr =>
                {
                    // With null data the result keeps its defaults: a null value and 0 bytes
                    // consumed.
                    if (data == null) return;

                    var tmp = new List<uint16_t>();
                    // Without a declared count, the rest of the buffer is read as 2-byte elements.
                    // With Count 10 and payloadIx 3, that is 7 / 2 = 3 elements, and the odd
                    // trailing byte is left.
                    elementCount = elementCount ?? (data?.Count - payloadIx ?? 0) / 2;
                    for (var i = 0; i < elementCount.Value; i++)
                        tmp.Add(new uint16_t(data, ref payloadIx));
                    
                    pr.ParsedValue = tmp;
                    // The size comes from the element count, 2 bytes each, not from the index.
                    pr.SizeOfParsedValue = 2 * elementCount.Value;
                }) },
                { "size_t",             (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new uint16_t(data, ref payloadIx), 2) },
                { "int16_t",            (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new int16_t(data, ref payloadIx), 2) },
                { "uint32_t",           (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new uint32_t(data, ref payloadIx), 4) },
                { "int32_t",            (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new int32_t(data, ref payloadIx), 4) },
                { "int32_t[]",     (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(pr =>
                {
                    // With null data the result keeps its defaults: a null value and 0 bytes
                    // consumed.
                    if (data == null) return;

                    var tmp = new List<int32_t>();
                    // Without a declared count, the rest of the buffer is read as 4-byte elements.
                    // With Count 14 and payloadIx 2, that is 12 / 4 = 3 elements.
                    elementCount = elementCount ?? (data?.Count - payloadIx ?? 0) / 4;
                    for (var i = 0; i < elementCount.Value; i++)
                        tmp.Add(new int32_t(data, ref payloadIx));
                    
                    pr.ParsedValue = tmp;
                    // The size comes from the element count, 4 bytes each, not from the index.
                    pr.SizeOfParsedValue = 4 * elementCount.Value;
                }) },

                { "farflash_pointer_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new farflash_pointer_t(data, ref payloadIx), 4) },
                { "eLogLevel",          (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => 
                    {
                        // A single byte cast to eLogLevel. With no byte at the index, the value is
                        // 0, and one byte is still reported as consumed.
                        var val = (data != null && data.Count > payloadIx ? data[payloadIx] : (byte) 0);
                        return new ParseResult((eLogLevel)val, 1);
                    }
                },
                { "float",              (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(pr =>
                    { 
                        var ix = payloadIx;
                        // Read with reverseBytes false. With null data the value is 0 and nothing
                        // is consumed.
                        var val = (data == null ? 0.0f : data.AsFloat(ref payloadIx, reverseBytes: false)); 
                        pr.SizeOfParsedValue = payloadIx - ix;
                        pr.ParsedValue = val;
                    })  
                },
                { "float[]",              (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(pr =>
                {
                    var ix = payloadIx;
                    // A declared count gives a fixed float[] of that length. Otherwise a
                    // List<float> grows with the data.
                    var singleElements = elementCount != null;
                    var parsedValues = new List<float>() as IEnumerable<float>;
                    if(singleElements)
                        parsedValues = new float[elementCount.Value];
                    // With null data and a declared count, the result is an array of zeros, and 0
                    // bytes are consumed.
                    if (data != null)
                    {
                        if(!singleElements)
                            elementCount = (data.Count - payloadIx) / 4;
                        for (var i = 0; i < elementCount; i++)
                        {
                            var tmp = data.AsFloat(ref payloadIx, reverseBytes: false);
                            if (singleElements)
                                ((float[]) parsedValues)[i] = tmp;
                            else ((List<float>) parsedValues).Add(tmp);
                        }
                    }
                    
                    // The consumed size is how far the float reads moved the local index.
                    pr.SizeOfParsedValue = payloadIx - ix;
                    pr.ParsedValue = parsedValues;
                })  
                },
                { "BOOL", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(
                    data == null ? false : Convert.ToBoolean(data[payloadIx])
                    , 1)},

                {"sensor_operating_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => 
                    {
                        // Reads two bytes. When the index is past the end, the value falls back to
                        // SENSOR_OPERATING_OFF, and 2 bytes are still reported.
                        var val = (data != null && data.Count > payloadIx ? data.AsUint16(ref payloadIx) : (ushort)sensor_operating_t.SENSOR_OPERATING_OFF);
                        return new ParseResult((sensor_operating_t)val, 2);
                    }},
                // safe data types below
                {"safe_data_uint8_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new safe_data_uint8_t(data, ref payloadIx), safe_data_uint8_t.ByteCount)},
                {"safe_data_bool_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new safe_data_bool_t(data, ref payloadIx), safe_data_bool_t.ByteCount) },
                {"safe_data_uint16_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new safe_data_uint16_t(data, ref payloadIx), safe_data_uint16_t.ByteCount) },
                {"safe_data_uint32_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new safe_data_uint32_t(data, ref payloadIx), safe_data_uint32_t.ByteCount) },
                {"safe_data32_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(new safe_data_uint32_t(data, ref payloadIx), safe_data_uint32_t.ByteCount)},
                // simple structs below
                {"ai_pv_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(data == null ? null : new common.ai_pv_t(data.ToArray(), ref payloadIx), common.ai_pv_t.ByteCount)},
               
                { "safe_ai_pv_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(data == null ? null : new safe_ai_pv_t(data.ToArray(), ref payloadIx), safe_ai_pv_t.ByteCount)},
                { "fparam_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(data == null ? null : new communication.fparam_t(data.ToArray(), ref payloadIx), communication.fparam_t.ByteCount)},
               
                { "v_min_max_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(data == null ? null : new communication.v_min_max_t(data.ToArray(), ref payloadIx), communication.v_min_max_t.ByteCount)},

                { "utils_f_statistics_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(data == null ? null : new communication.utils_f_statistics_t(data.ToArray(), ref payloadIx), communication.utils_f_statistics_t.ByteCount)},
                { "wci_diag_status_t", (int payloadIx, IReadOnlyList<byte> data, int? elementCount) => new ParseResult(data == null ? null : new Communication.DataFormat.WciDiagStatus(data.ToList(), ref payloadIx), Communication.DataFormat.WciDiagStatus.ByteCount)},
            };

        /// <summary>
        /// The value and byte count a ParseBytes returns. Parse advances the caller's index only by
        /// SizeOfParsedValue.
        /// </summary>
        public class ParseResult
        {
            public object ParsedValue;
            /// <summary>
            ///The number of bytes that was consumed when parsing the value
            /// </summary>
            public int SizeOfParsedValue;
            public ParseResult(object parsedValue, int sizeOfParsedValue)
            {
                ParsedValue = parsedValue;
                SizeOfParsedValue = sizeOfParsedValue;
            }

            /// <summary>
            /// The action fills in the fields. They start as null and 0, which is what a parser
            /// leaves when it returns early.
            /// </summary>
            public ParseResult(Action<ParseResult> parseAction)
            {
                parseAction(this);
            }
        }

        /// <summary>
        ///   Parse the supplied bytes as a type defined by dataType and return both the amount of consumed bytes and the parsed value
        /// </summary>
        public delegate ParseResult ParseBytes(int ix, IReadOnlyList<byte> data, int? elementCount);

        private string _line;
        private string _typeOfVariable;
        public string NameOfVariable;
        /// <summary>
        /// Holds the bracket count only when _knownSize is true; otherwise it is 0.
        /// </summary>
        private int _elementCount;
        // true if we have an array with explicitly stated amount of elements AND we were able to parse the amount
        private bool _knownSize;
        /// <summary>
        /// The type name, with "[]" appended for any bracketed declaration, whatever was inside the
        /// brackets.
        /// </summary>
        private string _parserKey;

        /// <summary>
        ///   Gets the paser needed to parse the data based on the 
        /// </summary>
        /// <value>The parser.</value>
        private ParseBytes Parser
        {
            // Lookup order: the exact key, then the element type with the brackets stripped, then
            // the pointer fallback. Null means Parse tries enums.
            get
            {
                ParseBytes ret;
                if (KnownParsers.TryGetValue(_parserKey, out ret))
                    return ret;
                if (KnownParsers.TryGetValue(_parserKey.TrimEnd('[', ']'), out ret))
                {
                    // An unsized array of a type without an array parser parses as a single
                    // element, because Parse passes a null count.
                    if (!_knownSize)
                        return ret;
                    // a fixed-size array of a type without an array parser: parse its elements one after the other
                    var elementParser = ret;
                    return (ix, data, elementCount) => new ParseResult(pr =>
                    {
                        var elements = new List<object>();
                        for (var i = 0; i < elementCount; i++)
                        {
                            // Each element starts where the previous one ended. A uint16_t[3] at
                            // index 10 reads at 10, 12 and 14, and consumes 6 bytes.
                            var element = elementParser(ix + pr.SizeOfParsedValue, data, null);
                            elements.Add(element.ParsedValue);
                            pr.SizeOfParsedValue += element.SizeOfParsedValue;
                        }
                        pr.ParsedValue = elements;
                    });
                }
                // handle postfix pointer on known data types that have set an alias in known types
                // for instance Int32_t_ptr in "Int32_t * Int32_t_ptr;"
                if (_parserKey.EndsWith("*"))
                    return KnownParsers["void*"];
                return null;
            }
        }

        /// <summary>
        /// Analyzes a line from a 'C' type header looking for known variable declaration.
        /// </summary>
        /// <param name="line">A line from a header file</param>
        /// <returns>null if no variable declaration was found. Otherwise the line was successfully parsed</returns>
        public static DataParser AnalyzeLine(string line)
        {
            var trimmedLine = line
                .Trim(' ', '\t', ';', '\r', '\n')
                .Replace("volatile", "");
            if (ShouldIgnoreLine(trimmedLine))
                return null;
            var match = Regex.Match(trimmedLine, @"\s*([a-zA-Z0-9_]+)\s+(\*?[a-zA-Z0-9_]+)");
            if (!match.Success)
            {
                // This fallback accepts a lone identifier. NameOfVariable then becomes "", because
                // that match has only two groups. A lone "void" is rejected.
                match = Regex.Match(trimmedLine, "^([a-zA-Z0-9_]+)$");
                if (!match.Success || match.Groups[1].Value == "void")
                    return null;
            }

            // Groups.Count is 3 only for the first pattern.
            var nameOfVariable = match.Groups.Count == 3 ? match.Groups[2].Value : "";
            var typeOfVariable = match.Groups[1].Value;
            // handle prefix pointer postfix
            if (nameOfVariable.StartsWith("*"))
            {
                // "int32_t *p" becomes type "int32_t*" with name "p", which the Parser getter maps
                // to the "void*" parser.
                typeOfVariable += "*";
                nameOfVariable = nameOfVariable.TrimStart('*');
            }
            var retVal = new DataParser { _line = line, _typeOfVariable = typeOfVariable, NameOfVariable = nameOfVariable };

            if (retVal._typeOfVariable == "struct")
                return null;
            // Only the first bracket pair is read. Its contents may be a name;
            // RemoveCommentsAndPreprocess turns numeric #define names into digits beforehand.
            var rexpMatch = Regex.Match(trimmedLine, @"\[([a-zA-Z0-9_]*)\]");
            
            retVal._elementCount = 0;
            // "uint8_t buf[16]" gives _knownSize true and count 16. "buf[]" and a bracketed name
            // that did not parse give false and 0.
            retVal._knownSize = rexpMatch.Success && 
                                Int32.TryParse(rexpMatch.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out retVal._elementCount);

            // call variables of all array types with type *whatever[]* for simplicity
            retVal._parserKey = rexpMatch.Success ? retVal._typeOfVariable + "[]" : retVal._typeOfVariable;
            return retVal;
        }

        private static bool ShouldIgnoreLine(string trimmedLine)
        {
            // Empty lines, and lines containing "typedef" or "#define" anywhere, produce no
            // parser.
            return string.IsNullOrEmpty(trimmedLine) ||
                   trimmedLine.Contains("typedef") ||
                   trimmedLine.Contains("#define") ||
                   Regex.IsMatch(trimmedLine, @"\s*\}\s*[A-Za-z0-9_]*;");
        }

        /// <summary>
        /// Parses the supplied data according to the previously analyzed line of code from a 'C' type header.
        /// First call the <see cref="AnalyzeLine()"/> to pass a 'C' code line to the parser and have it analyze the
        /// code.
        /// Then this method can be called to actually parse some data according to the code.
        /// </summary>
        /// <param name="data">The data. If null then the default when parsing that type of value is yet to be declared</param>
        /// <param name="payloadIx">In/out value. Order of struct fields is important so we parse continously on the same array where this index marks where we are. What it returns may be used in consequent calls to Parse</param>
        /// <returns></returns>
        /// <exception cref="Exception">The previous call to </exception>
        public object Parse(IReadOnlyList<byte> data, ref int payloadIx)
        {
            var parser = Parser;
            if (parser != null)
            {
                try
                {
                    // The count is passed only for arrays with a parsed size; everything else
                    // receives null.
                    var parsed = parser(payloadIx, data, _knownSize ? (int?) _elementCount : null);
                    // The index moves by the reported size, so a parser's own reading past or
                    // short of that size does not change where the next field starts.
                    payloadIx += parsed.SizeOfParsedValue;
                    return parsed.ParsedValue;
                }
                catch (Exception e)
                {
                    // The wrapper names the header line, so a failure can be traced to its
                    // declaration.
                    throw new Exception("Parsing of {0} failed".SafeStringFormat(_line), e);
                }
            }
            // an enum
            try
            {
                // A KeyNotFoundException anywhere in this block falls through to the
                // NotSupportedException below.
                var enumType = enum_t.GetEnum(_typeOfVariable);
                if (!_knownSize)
                    return enumType.SetValue(data, ref payloadIx);
                // a fixed-size array of enums: its values one after the other
                var values = new List<GsEnum>();
                // A fixed-size enum array reads its values one after another on the shared index.
                for (var i = 0; i < _elementCount; i++)
                    values.Add(enumType.SetValue(data, ref payloadIx).Value);
                return values;
            }
            catch (KeyNotFoundException)
            { }

            throw new NotSupportedException("I do not know how to parse '{0}'".SafeStringFormat(_line));
        }

        /// <summary>
        /// This overwrites any entry of the same name, built-in ones included. The dictionary is
        /// static, so every DataParser sees the change.
        /// </summary>
        public static void RegisterParser(string dataType, DataParser.ParseBytes parser)
        {
            KnownParsers[dataType] = parser;
        }

        public static void RegisterParser(string dataType, string schema)
        {
            // The schema is applied once per element, or once when there is no count. Every pass
            // writes into the same dictionary, and the size is how far ParseSchema moved ix.
            KnownParsers[dataType] = (ix, data, elementcount) =>
            {
                var structDict = new ObservableDictionary<string, object>();
                var startIx = ix;
                for (var i = 0; i < (elementcount ?? 1); i++)
                    CodeParser.ParseSchema(data, schema, structDict, ref ix, "");
                return new ParseResult(structDict, ix - startIx);
            };
        }

        /// <summary>
        /// This removes every "static" substring and the comments. It then substitutes each
        /// "#define NAME 123" value wherever NAME stands as a whole word, so "buf[LEN]" becomes
        /// "buf[16]" and gets a known size.
        /// </summary>
        internal static string RemoveCommentsAndPreprocess(string input)
        {
            input = input.Replace("static", "");
            var firstPass = RemoveComments(input);
            // Only defines with a plain decimal value are substituted.
            return Regex.Matches(firstPass, @"#define\s+([\w_]+)\s+(\d+)").Cast<Match>().Aggregate(firstPass, (current, match) => Regex.Replace(current, $@"\b{match.Groups[1].Value}\b", match.Groups[2].Value));
        }

        internal static string RemoveComments(string input)
        {
            var blockComments = @"/\*(.*?)\*/";
            var lineComments = @"//(.*?)\r?\n";
            var strings = @"""((\\[^\n]|[^""\n])*)""";
            var verbatimStrings = @"@(""[^""]*"")+";

            return Regex.Replace(input,
                $"{blockComments}|{lineComments}|{strings}|{verbatimStrings}",
                me =>
                !me.Value.StartsWith("/*") && !me.Value.StartsWith("//") ? me.Value : me.Value.StartsWith("//") ? Environment.NewLine : "",
                RegexOptions.Singleline);
        }
    }
}
