/*
 * A StreamWriter that writes the CSV header row from ZalleNoDataFormatCollection as its first line
 * when constructed, logging the stream's file name.
 */
using System.IO;
using System.Text;
using common.Communication.DataFormat;
using common.Utilities;

namespace common.Communication.Gateway
{
    /// <summary>
    /// Creates the csv-header as the first row in the txt-file.
    /// </summary>
    public class ZalleNoDataformatStreamWriter : StreamWriter
    {
        private Logger _logger = new Logger("GStreamWriter");
        private void WriteHeader(string name)
        {
            _logger.LogDebug($"Creating new streamwriter {name}");
            // Runs from the constructor, before the caller can write, so the header precedes all
            // data rows; like any write it may stay buffered until flushed.
            WriteLine(ZalleNoDataFormatCollection.CsvStringHeader());
        }

        public ZalleNoDataformatStreamWriter(FileStream stream)
            : base(stream)
        {
            WriteHeader(stream.Name);
        }

        public ZalleNoDataformatStreamWriter(FileStream stream, Encoding encoding)
            : base(stream, encoding)
        {
            WriteHeader(stream.Name);
        }
    }
}
