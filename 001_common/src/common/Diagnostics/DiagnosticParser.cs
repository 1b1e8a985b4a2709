using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using common.ServicePort;
using common.Utilities;

namespace common.Diagnostics
{
    /// <summary>
    /// This file contains all logic used to parse raw output from diagnostic_info, and parse it into a more readable format
    /// </summary>
    public static class DiagnosticParser
    {
        private static readonly string _fileNameCombined = "all_devices.csv";
        private static readonly string _fileNameCombinedsplitted = "all_devices_splitted.csv";

        /// <summary>
        /// Parses a diagnostic info stream of csv format, and writes it out in parsed and formatted format
        /// </summary>
        /// <param name="strRd">Input stream to parse seperate input streams by different commas.</param>
        /// <param name="strWrt">Output stream to write parsed output to in the form of a csv</param>
        /// <param name="tag">The device/node that produced this diag_info</param>
        public static void Parse(StreamReader strRd, StreamWriter strWrt, string tag)
        {
            // read header line
            int rawDataIx = ReadHeaderAndFindRawData(strRd);

            // while not eof
            string line;
            var columnIndexes = new Dictionary<string, int>();

            // The first pass reads every data row only to collect the full set of columns, so
            // every output row has the same width even when entries carry different attributes.
            while ((line = strRd.ReadLine()) != null)
            {
                // A line that starts with non-digit text followed by ':' or ',' is a section
                // marker (see the example below), not data. It is skipped here, and the second
                // pass uses it as TypeOfEntry.
                if (Regex.IsMatch(line.Trim(), @"^\D+[:,]"))
                    continue;

                // rawDataIx comes from the header. A row with fewer fields than that throws
                // IndexOutOfRangeException.
                var entry = new DiagnosticInfo(line.Split(',')[rawDataIx].AsBytesList(), acceptPartialData: false, decode: true);

                // Numbering continues from the current count, so column indexes stay contiguous
                // from 0 to Count-1 in first-seen order.
                var ix = columnIndexes.Count;
                foreach (var item in entry.Items)
                {
                    foreach (var val in item.DecodedData)
                    {
                        // The column key joins the attribute and the decoded field key, in the
                        // form "<module>(0x<hex>):<attribute>(0x<hex>):<key>".
                        var name = item.Attribute.Print() + $":{val.Key}";
                        int currIx;
                        if (!columnIndexes.TryGetValue(name, out currIx))
                        {
                            columnIndexes.Add(name, ix++);
                        }
                    }
                }
            }
            // Both passes read the same reader. A second pass is only possible when the underlying
            // stream can seek.
            ResetStream(strRd);

            // write data header line
            strRd.ReadLine();
            // Header order must match the indexes from the first pass. The trailing comma matches
            // the trailing comma on every data line.
            var outputHeader = $"Tag,TypeOfEntry,EntryId,TAI,TaiAsDatetime,TotalItems,Version," + columnIndexes.Keys.Aggregate("", (s, i) => s + i.Trim() + ",");
            strWrt.WriteLine(outputHeader);

            // Rows that come before any section marker are labelled Snapshot.
            string typeOfEntry = "Snapshot";
            while ((line = strRd.ReadLine()) != null)
            {
                // check if this is list instead of normal data

                // diagnostic_info:boot:hello,0x3060300,serialno:0x8c1a-34

                var pattern = @"^(\D+)[:,]";
                if (Regex.IsMatch(line.Trim(), pattern))
                {
                    // The marker text before the first ':' or ',' applies to all following data
                    // rows until the next marker.
                    typeOfEntry = Regex.Match(line.Trim(), @"^(\D+)[:,]").Groups[1].Value;
                    continue;
                }

                var entry = new DiagnosticInfo(line.Split(',')[rawDataIx].AsBytesList(), acceptPartialData: false, decode: true);

                // There is one slot per known column. Attributes this entry lacks stay null and
                // are written as empty cells.
                var values = new object[columnIndexes.Count];

                // Start by parsing DIAG_DATA as it is used for building the version number. Need to do it here to be sure the version is ready for printing.
                var version = "";
                foreach (var item in entry.Items)
                {
                    // The version is taken from the DIAG_DATA item. An entry without one gets an
                    // empty Version column.
                    if (item.Attribute == ServicePortExtensions.Get(eModuleId.MODULE_ID_CONFIG, "ATTRID_CONFIG_DIAG_DATA"))
                    {
                        version = DecodeVersion(item).ToString();
                    }
                    foreach (var val in item.DecodedData)
                    {
                        var name = item.Attribute.Print() + $":{val.Key}";
                        // Every name is present, because the first pass decoded the same lines the
                        // same way.
                        var ix = columnIndexes[name];
                        values[ix] = val.Value;
                    }
                }
                for (int k = 0; k < values.Length; k++)
                {
                    if (values[k] == null)
                        values[k] = "";
                }

                // The dynamic cast makes the PrettyPrint overload be chosen by each value's
                // runtime type.
                var dataLine = $"{tag},{typeOfEntry},{entry.EntryId},{entry.TAI},{entry.TaiAsDatetime.ToLogFormat()},{entry.TotalItems},{version}," + values.Aggregate("", (s, i) => (string)(s + PrettyPrinter.PrettyPrint((dynamic)i) + ","));

                strWrt.WriteLine(dataLine);
            }
        }

        private static string Print(this ServicePortAttribute attribute)
        {
            // The "MODULE_ID_" prefix is dropped from the module name. Module and attribute ids
            // are printed in hex.
            return $"{attribute.ObjectId.ToString().Replace(@"MODULE_ID_", "")}(0x{(int)attribute.ObjectId:X}):{attribute.Name}(0x{attribute.AttributeId:X})";
        }

        /// <summary>
        /// Decodes the version from a diag_data attribute
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static Version DecodeVersion(DiagnosticInfo.DiagnosticItem item)
        {
            var hasHw = HasHWVersion(item);
            // With exactly 8 data bytes the version starts at byte 0. Otherwise bytes 0 and 1 are
            // skipped. For example, with 6 bytes, bytes 2 to 5 become hw.major.minor.build. Data
            // must hold at least start + 4 bytes.
            var ix = hasHw ? 0 : 2;
            var hw = item.Data[ix++];
            var major = item.Data[ix++];
            var minor = item.Data[ix++];
            var build = item.Data[ix];

            return new Version(hw, major, minor, build);
        }

        private static bool HasHWVersion(DiagnosticInfo.DiagnosticItem item)
        {
            return item.Data.Count == 8;
        }

        /// <summary>
        /// Read the header from the stream to determine where to find the raw datay
        /// </summary>
        /// <param name="strRd">The stream to read from</param>
        /// <returns>The index to find the RawData</returns>
        private static int ReadHeaderAndFindRawData(StreamReader strRd)
        {
            ResetStream(strRd);
            var headerLine = strRd.ReadLine();
            if (headerLine == null)
            {
                throw new EndOfStreamException("The file does not contain any data - Expecting Diag file header");
            }
            // The index is the count of fields before the first one containing "RawData"
            // (substring match). For example, "Time,Node,RawData" gives 2. With no match it equals
            // the field count, which is past the last column.
            return headerLine.Split(',').TakeWhile(s => !Regex.IsMatch(s, "RawData")).Count();
        }

        private static void ResetStream(StreamReader stream)
        {
            if (stream.BaseStream.CanSeek)
            {
                stream.BaseStream.Position = 0;
                // The reader keeps its own buffer, so it must be discarded after moving Position
                // or ReadLine would return stale text.
                stream.DiscardBufferedData();
            }
        }

        /// <summary>
        /// Parses all csv formated diagnostic files from input folder and writes output csv with decoded diag_info files in the respecive output folders (under diag_info folder)
        /// </summary>
        /// <param name="diagFolder">Folder containing all diag_info files of .csv format.</param>
        public static string Parse(string diagFolder)
        {
            // Cleanup and create folders
            var cleanFilesFolder = CreateCleanFiles(diagFolder);

            // decodes the raw date from the diagnostic.
            // Creates one parsed file per .csv file
            var parsedFilesFolder = ParseCleanFiles(diagFolder, cleanFilesFolder);

            // Combine csv files into one big csv
            var mismatchedFiles = CombineFiles(parsedFilesFolder);

            // Splits the columns into file pro device
            SplitColumns(parsedFilesFolder);

            // Holds the quoted, comma-separated names of files left out for a differing header. It
            // is empty when all headers matched.
            return mismatchedFiles;
        }

        /// <summary>
        /// Splits a combined csv into one file per device and column. This will make it easy to see all data for a certain metric of the device, easily used in excel
        /// </summary>
        /// <param name="outputfolder"></param>
        private static void SplitColumns(string outputfolder)
        {
            var outputfile = Path.Combine(outputfolder, _fileNameCombinedsplitted);
            var combineFile = Path.Combine(outputfolder, _fileNameCombined);

            var deviceHeadings = new List<string>();

            // CreateNew throws if the file exists. The output folder is recreated in
            // ParseCleanFiles, so this holds within a single run.
            using (var strWrt = new StreamWriter(File.Open(outputfile, FileMode.CreateNew, FileAccess.Write)))
            {
                // write new combined file
                using (var strRd = new StreamReader(File.Open(combineFile, FileMode.Open, FileAccess.Read)))
                {
                    // get file header and expand headers to include device.
                    // EntryId:SN will become EntryId:SN for all devices

                    deviceHeadings = (strRd.ReadLine() ?? "").Split(',').ToList();
                    var newOutputheading = new List<string>();
                    // each column is expanded as in the first row that holds several values in it
                    var columnParts = deviceHeadings.Select(h => new[] { h }).ToList();
                    string row;
                    // A column's width is fixed by the first row whose cell holds more than one
                    // '|' part. Cells without '|' leave the column open for later rows.
                    while ((row = strRd.ReadLine()) != null)
                    {
                        var rowValues = row.Split(',');
                        for (var col = 0; col < rowValues.Length && col < columnParts.Count; col++)
                        {
                            if (columnParts[col].Length == 1)
                                columnParts[col] = rowValues[col].Split('|');
                        }
                    }
                    var ix = 0;
                    foreach (var item in deviceHeadings)
                    {
                        var strs = columnParts[ix++];
                        if (strs.Length == 1)
                        {
                            newOutputheading.Add(item);
                        }
                        else
                        {
                            // For example, heading "X" with cell "a:1|b:2" becomes headings "X:a"
                            // and "X:b".
                            newOutputheading.AddRange(strs.Select(s => item + @":" + s.Split(':').First()));
                        }
                    }

                    strWrt.WriteLine(string.Join(",", newOutputheading));

                    // This second pass writes values using the widths found above.
                    ResetStream(strRd); // jump to start of stream
                    strRd.ReadLine(); // skip old headings

                    // Change content to only include on value per device/Attribute
                    string line;
                    var outputValues = new List<string>();
                    while ((line = strRd.ReadLine()) != null)
                    {
                        outputValues.Clear();
                        ix = 0;
                        foreach (var val in line.Split(',').ToList())
                        {
                            var strs = val.Split('|');
                            if (strs.Length == 1)
                            {
                                outputValues.Add(val);
                                // a column expanded for other rows keeps its width
                                outputValues.AddRange(Enumerable.Repeat("", ix < columnParts.Count ? columnParts[ix].Length - 1 : 0));
                            }
                            else
                            {
                                // Only the text after the last ':' is kept: "a:1|b:2" becomes
                                // "1","2".
                                outputValues.AddRange(strs.Select(s => s.Split(':').Last()));
                            }
                            ix++;
                        }

                        strWrt.WriteLine(string.Join(",", outputValues));
                    }

                    strRd.Close();
                }

                strWrt.Flush();
                strWrt.Close();
            }
        }

        private static string CombineFiles(string folder)
        {
            // create file on outputfolder
            var outputfile = Path.Combine(folder, _fileNameCombined);

            string firstLine = null;
            var error = "";
            using (var strWrt = new StreamWriter(File.Open(outputfile, FileMode.CreateNew, FileAccess.Write)))
            {
                // Only the "Output_" files written by ParseCleanFiles are matched, so the combined
                // files are never read back in. The first file enumerated sets the header for all
                // others, and enumeration order is not guaranteed.
                foreach (var outputFile in Directory.EnumerateFiles(folder, "Output*.csv", SearchOption.TopDirectoryOnly))
                {
                    using (var strRd = new StreamReader(File.Open(outputFile, FileMode.Open, FileAccess.Read)))
                    {
                        if (firstLine == null)
                        {
                            firstLine = strRd.ReadLine();
                            strWrt.WriteLine(firstLine);
                        }
                        else
                        {
                            var headerLine = strRd.ReadLine();
                            if (firstLine != headerLine)
                            {
                                error += $@"""{Path.GetFileName(outputFile)}"", ";
                                // The file's rows are dropped entirely and its name is reported to
                                // the caller.
                                continue; // do not merge csvs with different headings
                            }
                        }

                        string line;

                        while ((line = strRd.ReadLine()) != null)
                        {
                            strWrt.WriteLine(line);
                        }
                        
                        strRd.Close();
                    }
                }

                strWrt.Flush();
                strWrt.Close();
            }

            return error;
        }

        /// <summary>
        /// Parses all files in clean output folder, and create new outputfile for each file
        /// </summary>
        private static string ParseCleanFiles(string diagFolder, string cleanFilesFolder)
        {
            var outputfolder = Path.Combine(diagFolder, "output");
            CreateAndCleanFolder(outputfolder);

            // parse the diagnostic_info 
            foreach (var inputFile in Directory.EnumerateFiles(cleanFilesFolder, "*.csv", SearchOption.TopDirectoryOnly))
            {
                var filename = Path.GetFileName(inputFile);
                if (filename == null)
                    throw new FileNotFoundException($"Cannot find file name on file with path: {inputFile}");
                var cleanFile = Path.Combine(cleanFilesFolder, filename);

                string tag;

                // The tag is the leading run of uppercase letters, digits, '_' and '-' before a
                // "_dddd_d_d" group or "_plain_" plus 18 digits. For example, "ABC_1234_5_6.csv"
                // gives "ABC".
                var tagMatch1 = Regex.Match(filename, @"^([A-Z0-9_-]*)[_]+\d{4}_\d+_\d+.*");
                var tagMatch2 = Regex.Match(filename, @"^([A-Z0-9_-]*)_\d{4}_\d+_\d+.*");
                var tagMatch3 = Regex.Match(filename, @"^([A-Z0-9_-]*)_plain_\d{18}");

                if (Regex.Match(filename, "[Oo]utput").Success) continue; // this file is an old outputfile, no need to parse this file again
                if (tagMatch1.Success)
                    tag = tagMatch1.Groups[1].ToString();
                else if (tagMatch2.Success)
                    tag = tagMatch2.Groups[1].ToString();
                else if (tagMatch3.Success)
                    tag = tagMatch3.Groups[1].ToString();
                else
                {
                    // One file whose name fits no pattern aborts the whole run.
                    throw new Exception($"Problem gettig tag name from file name: {filename}");
                }

                // CombineFiles relies on this "Output_" prefix.
                var outputFile = Path.Combine(outputfolder, $"Output_{filename}");
                using (var strWrt = new StreamWriter(File.Open(outputFile, FileMode.CreateNew, FileAccess.Write)))
                {
                    using (var strRd = new StreamReader(File.Open(cleanFile, FileMode.Open, FileAccess.Read)))
                    {
                        Parse(strRd, strWrt, tag);
                    }
                }
            }

            return outputfolder;
        }

        /// <summary>
        /// Creates a new folder which contains the diag_info outputfile with only the RawData column. Prepares files for parsing
        /// </summary>
        private static string CreateCleanFiles(string diagFolder)
        {
            // The folder is deleted and recreated, so earlier clean files never mix with this run.
            var outputfolder = Path.Combine(diagFolder, "clean");
            CreateAndCleanFolder(outputfolder);

            // create output files for for each file containing only diag_info logs
            var inputFiles = Directory.EnumerateFiles(diagFolder, "*.csv", SearchOption.TopDirectoryOnly).Where(s => !Regex.IsMatch(Path.GetFileName(s), @".*[Oo]utput.*"));

            foreach (var inputFile in inputFiles)
            {
                var file = Path.GetFileName(inputFile);
                if (file == null)
                    throw new Exception($"Filename is not found for {inputFile}");
                var outputFile = Path.Combine(outputfolder, file);
                using (var strRd = new StreamReader(File.Open(inputFile, FileMode.Open, FileAccess.Read)))
                {
                    using (var strWrt = new StreamWriter(File.Open(outputFile, FileMode.CreateNew, FileAccess.Write)))
                    {
                        string line;
                        while ((line = strRd.ReadLine()) != null)
                        {
                            // Empty fields are removed first so trailing commas are ignored. Each
                            // line keeps only its last non-empty field, for example "a,b,,0102,"
                            // becomes "0102".
                            var v = line.Split(',').ToList();
                            v.RemoveAll(s => s == @"");
                            if (v.Count == 0)
                                continue; // blank line
                            strWrt.WriteLine(v.Last());
                        }
                        strWrt.Flush();
                        strWrt.Close();
                    }
                    strRd.Close();
                }
            }

            return outputfolder;
        }

        private static void CreateAndCleanFolder(string cleanFilesFolder)
        {
            if (Directory.Exists(cleanFilesFolder))
            {
                // This deletes the folder recursively, including every file from earlier runs.
                Directory.Delete(cleanFilesFolder, true);
            }

            Directory.CreateDirectory(cleanFilesFolder);
        }
    }
}
