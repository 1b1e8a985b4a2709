/*
 * Builds diagnostic logs in the text form the parser reads, runs DiagnosticParser.Parse on a
 * folder of them and checks the two CSV files it writes into an "output" subfolder:
 * all_devices.csv with one row per entry of every log, tagged GS01-A or GS01-B from the file
 * names, and all_devices_splitted.csv with each multi-value cell spread over its own columns. Item
 * and Entry lay out the binary entry that each log line carries in hex as its last field, and
 * DiagFile wraps entries in such lines. InTempFolder gives each test a fresh folder and removes it
 * afterwards. The last test decodes one entry directly and pretty-prints its statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using common.Diagnostics;
using common.ServicePort;
using common.Tests.Support;
using common.Utilities;
using Xunit;
using Reg = common.ServicePort.ServicePortAttributeRegistry350;

namespace common.Tests.Diagnostics
{
    public class DiagnosticsTests
    {
        /// <summary>
        /// The column name the parser gives the COMMUNICATION module's DIAG_STATUS attribute; the
        /// combined file has its hourly, daily, monthly and publish_factor columns.
        /// </summary>
        private const string DiagStatus = "COMMUNICATION(0x41):DIAG_STATUS(0x20)";

        // ModuleId, AttributeId, Size (LE), Data
        private static byte[] Item(eModuleId module, byte attributeId, params byte[] data)
        {
            // For the 13-byte status item of DiagFile this gives the module byte, the attribute
            // byte, then 0D 00, then the data.
            return new[] { (byte)module, attributeId }.Concat(BitConverter.GetBytes((ushort)data.Length)).Concat(data).ToArray();
        }

        // EntryId, TAI, ByteCount (all LE), TotalItems, items
        private static List<byte> Entry(uint entryId, uint tai, params byte[][] items)
        {
            // ByteCount counts only the items' bytes, not the 11-byte entry header; the two items
            // of DiagFile give 12 + 17 = 29.
            var body = items.SelectMany(i => i).ToList();
            return BitConverter.GetBytes(entryId).Concat(BitConverter.GetBytes(tai)).Concat(BitConverter.GetBytes((ushort)body.Count))
                .Concat(new[] { (byte)items.Length }).Concat(body).ToList();
        }

        // A diagnostic_info log as DiagnosticInfo.ToStringPlain writes it (RawData last); "Hourly:" and "Daily:" start a group.
        private static List<string> DiagFile(params uint[] entryIds)
        {
            var lines = new List<string> { "EntryId,TAI,TaiAsDatetime,TotalItems,Items,RawData", "Hourly:" };
            foreach (var id in entryIds)
            {
                // Its data starts 2, 5, 1, id, which the parser shows as Version 2.5.1.id; all 8
                // bytes also appear in hex in the CONFIG RAW column.
                var version = Item(eModuleId.MODULE_ID_CONFIG, Reg.ATTRID_CONFIG_DIAG_DATA, 2, 5, 1, (byte)id, 0, 0, 0, 0);
                // Hourly, daily and monthly as little-endian u32 values, then a publish factor of
                // 3; hourly 40 00 00 80 reads 0x80000040, printed as Raw:80000040 with flags
                // WARMUP & F, the two zero values as NULL and 00000000.
                var status = Item(eModuleId.MODULE_ID_COMMUNICATION, Reg.ATTRID_COMM_DIAG_STATUS, 0x40, 0, 0, 0x80, 0, 0, 0, 0, 0, 0, 0, 0, 3);
                // Entry 3 follows a "Daily:" line, so its type is Daily while entries 1 and 2 stay
                // Hourly.
                if (id == 3)
                {
                    lines.Add("Daily:");
                }
                // The fields before the hex are filler ("x", "items"); the items themselves come
                // from the RawData hex.
                lines.Add($"{id}, {id * 100}, x, 2, items, {Entry(id, id * 100, version, status).AsHexString()}");
            }
            return lines;
        }

        private static void InTempFolder(Action<string> test)
        {
            Registrations.EnsureRegistered();
            // the logs' own path may hold "output"; only the parser's own output files are left out
            var root = Path.Combine(Path.GetTempPath(), "SiteOutput_" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "diag");
            Directory.CreateDirectory(folder);
            try
            {
                test(folder);
            }
            finally
            {
                // Deleting the root rather than the diag folder also removes the output folder the
                // parser writes, even when the test fails.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AFolderOfDiagnosticLogsIsDecodedCombinedAndSplit()
        {
            InTempFolder(folder =>
            {
                File.WriteAllLines(Path.Combine(folder, "GS01-A_2024_05_17.csv"), DiagFile(1, 2, 3));
                File.WriteAllLines(Path.Combine(folder, "GS01-B_plain_636123456789012345.csv"), DiagFile(1, 2, 3));

                // Both logs hold the same three entries, so their rows differ only by the tag
                // taken from the file name; Parse's result must be the empty string.
                Assert.Equal("", DiagnosticParser.Parse(folder));

                var output = Path.Combine(folder, "output");
                var combined = File.ReadAllLines(Path.Combine(output, "all_devices.csv"));
                Assert.Equal("Tag,TypeOfEntry,EntryId,TAI,TaiAsDatetime,TotalItems,Version,CONFIG(0x29):Diag Data(0x1):RAW,"
                             + $"{DiagStatus}:hourly,{DiagStatus}:daily,{DiagStatus}:monthly,{DiagStatus}:publish_factor,", combined[0]);
                Assert.Contains("GS01-A,Hourly,2,200,1958-01-01T00:03:56.000,2,2.5.1.2,0205010200000000,"
                                + "Flags:WARMUP & F|Raw:80000040,Flags:NULL|Raw:00000000,Flags:NULL|Raw:00000000,0x03,", combined);

                // one column per value of a multi-value cell, one row per entry
                var split = File.ReadAllLines(Path.Combine(output, "all_devices_splitted.csv"));
                // The first eight columns stay whole (the CONFIG RAW cell holds a single value),
                // so the ninth and tenth are the first split status columns.
                Assert.Equal($"{DiagStatus}:hourly:Flags,{DiagStatus}:hourly:Raw", string.Join(",", split[0].Split(',').Skip(8).Take(2)));
                // Rows are compared by tag, type and entry id after sorting, so the order in which
                // files and entries are written doesn't matter.
                var rows = split.Skip(1).Select(l => string.Join(",", l.Split(',').Take(3))).OrderBy(r => r);
                Assert.Equal(new[] { "GS01-A,Daily,3", "GS01-A,Hourly,1", "GS01-A,Hourly,2", "GS01-B,Daily,3", "GS01-B,Hourly,1", "GS01-B,Hourly,2" }, rows);
                // Every row, Daily ones too, carries the same status values, as DiagFile gives
                // each entry the same status item.
                Assert.All(split.Skip(1), l => Assert.Contains(",WARMUP & F,80000040,NULL,", l));
            });
        }

        [Fact]
        public void BlankLinesInALogAreSkipped()
        {
            InTempFolder(folder =>
            {
                var lines = DiagFile(1, 2);
                // An empty line and a line of bare commas go right after "Hourly:"; the combined
                // file must still hold only the header and the two entries.
                lines.InsertRange(2, new[] { "", ",,," });
                File.WriteAllLines(Path.Combine(folder, "GS01-A_2024_05_17.csv"), lines);

                Assert.Equal("", DiagnosticParser.Parse(folder));

                Assert.Equal(3, File.ReadAllLines(Path.Combine(folder, "output", "all_devices.csv")).Length);
            });
        }

        [Fact]
        public void AColumnEmptyInTheFirstRowIsSplitAsInTheOtherRows()
        {
            InTempFolder(folder =>
            {
                var lines = DiagFile(2);
                // Entry 1 has the version item only and goes first, so the first data row is the
                // one without any DIAG_STATUS cells.
                var versionOnly = Entry(1, 100, Item(eModuleId.MODULE_ID_CONFIG, Reg.ATTRID_CONFIG_DIAG_DATA, 2, 5, 1, 1, 0, 0, 0, 0));
                lines.Insert(2, $"1, 100, x, 1, items, {versionOnly.AsHexString()}");
                File.WriteAllLines(Path.Combine(folder, "GS01-A_2024_05_17.csv"), lines);

                DiagnosticParser.Parse(folder);

                var split = File.ReadAllLines(Path.Combine(folder, "output", "all_devices_splitted.csv")).Select(l => l.Split(',')).ToList();
                var flags = Array.IndexOf(split[0], $"{DiagStatus}:hourly:Flags");
                // The missing value still takes its Flags cell, left empty, and the row stays as
                // wide as the header.
                Assert.Equal(new[] { "", "WARMUP & F" }, new[] { split[1][flags], split[2][flags] });
                Assert.Equal(split[0].Length, split[1].Length);
            });
        }

        [Fact]
        public void AnEntryShorterThanItsItemsSayIsRefused()
        {
            InTempFolder(folder =>
            {
                var lines = DiagFile(1);
                // The whole entry is 11 header bytes, a 4-byte item header and 4 data bytes; 30
                // hex digits are 15 bytes, which end right after the item header, so the item's
                // declared 4 data bytes are missing.
                var cut = Entry(2, 200, Item(eModuleId.MODULE_ID_CONFIG, Reg.ATTRID_CONFIG_DIAG_DATA, 2, 5, 1, 2)).AsHexString().Substring(0, 30);
                lines.Add($"2, 200, x, 1, items, {cut}");
                File.WriteAllLines(Path.Combine(folder, "GS01-A_2024_05_17.csv"), lines);

                // Parse does not skip the short entry: the decoder's exception reaches the caller.
                var ex = Assert.Throws<ArgumentOutOfRangeException>(() => DiagnosticParser.Parse(folder));
                Assert.Contains("Not enough data", ex.Message);
            });
        }

        [Fact]
        public void AnEntrysStatisticsArePrettyPrinted()
        {
            Registrations.EnsureRegistered();
            // Nine floats, 36 bytes: the current value at 0, then a daily and a monthly block,
            // each a count followed by max, min and average; the zeros at indexes 1 and 5 only
            // hold the places of the counts copied over them.
            var floats = new[] { 21.5f, 0, 23.5f, 20f, 21.75f, 0, 24.5f, 19f, 21.25f };
            var data = floats.SelectMany(BitConverter.GetBytes).ToArray();
            Array.Copy(BitConverter.GetBytes(7u), 0, data, 4, 4);    // daily measurement count
            Array.Copy(BitConverter.GetBytes(210u), 0, data, 20, 4); // monthly measurement count

            var entry = new DiagnosticInfo(Entry(9, 100, Item(eModuleId.MODULE_ID_SYSTEMP, Reg.SYSTEMP_ATTRID_STATISTICS, data)));

            // The dynamic cast picks the PrettyPrint overload by each value's runtime type; max,
            // min and average print with two decimals.
            var printed = entry.Items.Single().DecodedData.Select(kv => kv.Key + "=" + (string)PrettyPrinter.PrettyPrint((dynamic)kv.Value));
            Assert.Equal(new[]
            {
                "diag_current=Status:Good(0x80)|Value:21.5",
                "diag_daily=#:7|max:23.50|min:20.00|avg:21.75",
                "diag_monthly=#:210|max:24.50|min:19.00|avg:21.25"
            }, printed);
        }
    }
}
