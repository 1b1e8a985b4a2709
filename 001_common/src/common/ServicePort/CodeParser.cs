/*
 * Parses a schema text into a payload dictionary: comments are stripped, enums declared in it are
 * registered, and each line that DataParser.AnalyzeLine recognises reads its value from data,
 * advancing the shared payloadIx cursor. The value is then stored under prefix plus the variable
 * name.
 */
using System;
using System.Collections.Generic;
using common.Utilities;

namespace common.ServicePort
{
    public static class CodeParser
    {
        public static void ParseSchema(IReadOnlyList<byte> data, string schema, ObservableDictionary<string, object> parsedPayLoad, ref int payloadIx, string prefix)
        {
            schema = DataParser.RemoveCommentsAndPreprocess(schema);

            enum_t.RegisterEnum(schema);

            string[] lines = schema.Split(new [] { '\n' });

            foreach (var line in lines)
            {
                DataParser parser = DataParser.AnalyzeLine(line);

                if (parser == null)
                {
                    continue;
                }

                object parsed = parser.Parse(data, ref payloadIx);

                // Remove the automatic array naming [i] that only applies to schemas not serial packets
                if (!string.IsNullOrEmpty(prefix)
                    && parsedPayLoad.ContainsKey(parser.NameOfVariable)
                    && data == null)
                {
                    // When a prefix is given, data is null and the name already exists, the
                    // earlier entry is dropped, and this line and every later one are stored under
                    // the RW: prefix.
                    prefix = "RW:";
                    parsedPayLoad.Remove(parser.NameOfVariable);
                }

                parsedPayLoad[prefix + parser.NameOfVariable] = parsed;
            }
        }
    }
}
