/*
 * Represents one firmware image, read from a .gsbin file, a stream or a download, or built from
 * values a device reports, and raises change notifications as its fields fill in. File bytes pass
 * through UpdateInformationFromByte, which splits off a 4-byte length header and a trailing CRC.
 * CheckFirmwareFile then verifies that CRC and reads size, CRC, version number and version text at
 * fixed offsets inside the payload. Setting FileName starts that read at once, and LocateGsBinFile
 * picks a file by FirmwareType. Equality compares only version text, FwSize and Crc32, so a file
 * image can be matched against a device report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using common.GsProg;
using common.Properties;
using common.ServicePort;
using common.ServicePort.common;
using static common.GS01Base;

namespace common.Utilities
{
    public class FirmwareInfo : IEquatable<FirmwareInfo>, INotifyPropertyChanged
    {
        /// <summary>
        /// These offsets index into Bytes, the payload after the 4-byte file header, not the raw
        /// file: four version-number bytes at 500, the embedded size at 504, the embedded CRC at
        /// 508 and zero-terminated version text from 512.
        /// </summary>
        private const int VersionNumberAddressInFirmware = 500;
        private const int CrcAddressInFirmware = 508;
        private const int SizeAddressInFirmware = 504;
        private const int VersionStringAddressInFirmware = 512;
        private const int FirmwareHeaderLength = 4;
        /// <summary>
        /// Used only by ByteCount; version text read from a file ends at the first zero byte, not
        /// at this length.
        /// </summary>
        private const int VersionStringMaxLength = 128;

        private readonly Logger _logger = new Logger(nameof(FirmwareInfo));

        private string _version = "";
        private string _bootLoader = "";
        private string _fileName;
        /// <summary>
        /// Size is the payload length actually read, FwSize is the size the firmware carries or the
        /// device reports, Crc32 is the embedded or reported CRC, and FileCrc32 is the .gsbin
        /// trailer CRC.
        /// </summary>
        private uint? _size;
        private uint? _fwSize;
        private uint? _crc32;
        private uint? _fileCrc32;
        /// <summary>
        /// The setter throws FileNotFoundException with the full path when the file is missing;
        /// otherwise it stores the path, notifies, and reads and validates the file immediately, so
        /// read and CRC errors come out of the setter while the new path stays stored.
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                if(!File.Exists(value))
                    throw new FileNotFoundException(Path.GetFullPath(value));
                _fileName = value;
                OnPropertyChanged();

                ReadFileInformation();
            }
        }

        /// <summary>
        /// Holds only the payload, without the length header or trailing CRC; replaced on every
        /// file, stream or download read.
        /// </summary>
        public byte[] Bytes { get; private set; }

        public string Version
        {
            get => _version;
            set
            {
                if (value == _version)
                    return;
                _version = value;
                OnPropertyChanged();
            }
        }

        public string BootLoader
        {
            get => _bootLoader;
            set
            {
                if (value == _bootLoader)
                    return;
                _bootLoader = value;
                OnPropertyChanged();
            }
        }

        public uint? Size
        {
            get => _size;
            private set { if(value == _size) return;  _size = value;  OnPropertyChanged(); }
        }

        public uint? FwSize
        {
            get => _fwSize;
            private set { if(value == _fwSize) return;  _fwSize = value;  OnPropertyChanged(); }
        }

        public uint? Crc32
        {
            get => _crc32;
            private set { if(value == _crc32) return;  _crc32 = value;  OnPropertyChanged(); }
        }

        public uint? FileCrc32
        {
            get => _fileCrc32;
            set { if(value == _fileCrc32) return;  _fileCrc32 = value;  OnPropertyChanged(); }
        }

        public bool? IsSIL2
        {
            get
            {
                if (string.IsNullOrEmpty(Version))
                {
                    return null;
                }
                if (Version.Contains("SIL2"))
                {
                    return true;
                }
                if (Version.Contains("3.0.1"))
                {
                    return false;
                }
                if (Version.Contains("3.0.0.0"))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Null when Version is empty, true whenever IsSIL2 is false, and otherwise true only if
        /// the text contains FULLDIAG in any letter case.
        /// </summary>
        public bool? IsFullDiag => string.IsNullOrEmpty(Version) ? null : IsSIL2 == false ? true : Version.ToUpperInvariant().Contains("FULLDIAG");

        /// <summary>
        /// Stays null until set from the four bytes at offset 500, from a four-entry device list,
        /// or from text; a failed text parse leaves it unchanged.
        /// </summary>
        public Version VersionNumber { get; private set; }

        public FirmwareInfo()
        {
        }

        /// <summary>
        /// Reads up to Length bytes from the stream's current position, so the stream must support
        /// Length; the reader is not disposed here.
        /// </summary>
        public FirmwareInfo(Stream stream) 
            : this()
        {
            var binaryReader = new BinaryReader(stream);
            var fileContent = binaryReader.ReadBytes((int)stream.Length);
            UpdateInformationFromByte(fileContent);
        }

        /// <summary>
        /// Builds the instance from a decoded device payload; Version must be set first because
        /// both the text parse and the old-style RAW check depend on its length and content.
        /// </summary>
        internal FirmwareInfo(IDictionary<string, object> parsedPayload)
            : this()
        {
            Version = (string) parsedPayload.Get("firmware_version");
            var list = (List<uint8_t>) parsedPayload.Get("version", null, true);
            // Only a list of exactly four entries becomes VersionNumber; any other count, or no
            // list, falls back to parsing the version text.
            if(list?.Count == 4)
                VersionNumber = new Version((byte)list[0], (byte)list[1], (byte)list[2], (byte)list[3]);
            else
                ParseVersionNumberFromText();

            if (!parsedPayload.ContainsKey("sw_crc32"))
            {
                // Old style firmware info parsing. We have to look for the numeric data within the RAW field.
                ParseOldFirmwareInfo(parsedPayload);
                return;
            }

            Crc32 = (uint32_t) parsedPayload.Get("sw_crc32");
            FwSize = (uint32_t) parsedPayload.Get("sw_length");
            BootLoader = (string) parsedPayload.Get("bootloader_version", null, true);
        }

        private void ParseVersionNumberFromText()
        {
            // Attempt to find version number pattern (maj.min.patch.something) in the version text string
            var match = System.Text.RegularExpressions.Regex.Match(Version, @"(\d+\.\d+\.\d+\.\d+)");
            if (match.Success)
            {
                VersionNumber = new Version(match.Groups[1].Value);
            }
            else
            {
                _logger.LogWarning($"Failed to parse version number from '{Version}'");
            }
        }

        private void ParseOldFirmwareInfo(IDictionary<string, object> parsedPayload)
        {
            var raw = (List<byte>) parsedPayload.Get("RAW");

            var indexOfNull = raw.IndexOf(0);
            if (indexOfNull != Version.Length || indexOfNull + 9 != raw.Count)
                throw new ServicePortException($"Failed to parse {nameof(FirmwareInfo)} from {raw.AsHexVerbose()}");

            var i = indexOfNull + 1;
            FwSize = raw.AsUint32(ref i);
            Crc32 = raw.AsUint32(ref i);
        }

        /// <summary>
        /// FirmwareType is assigned before FileName because a null path makes LocateGsBinFile
        /// choose a file by that type, and the FileName setter then reads it.
        /// </summary>
        public FirmwareInfo(eFirmwareType? fwType = null, string pathToGsBinFile = null)
        {
            FirmwareType = fwType;
            FileName = pathToGsBinFile?? LocateGsBinFile();
        }

        public FirmwareInfo(string versionString)
        {
            Version = versionString;
            ParseVersionNumberFromText();
        }


        /// <summary>
        /// A null or empty version string gives VersionNumber 2.0 without any parsing.
        /// </summary>
        public static FirmwareInfo Rev2Firmware(string versionString)
        {
            var fw = new FirmwareInfo() {Version = versionString};
            if (!string.IsNullOrEmpty(versionString))
            {
                fw.ParseVersionNumberFromText();
            }
            else
            {
                fw.VersionNumber = new Version(2, 0);
            }
            return fw;
        }

        public eFirmwareType? FirmwareType { get; }
        /// <summary>
        /// Evaluates to 4 + 128 + 8 = 140.
        /// </summary>
        public static int ByteCount => 4 + VersionStringMaxLength + 8;
        /// <summary>
        /// The file name is cleared first so that ToString and the CRC error message treat the data
        /// as downloaded rather than tied to an earlier file.
        /// </summary>
        public async Task DownloadFirmwareAsync(Uri downloadUrl)
        {
            using var httpClient = new HttpClient();

            _fileName = null;
            OnPropertyChanged(nameof(FileName));

            _logger.LogDebug("Downloading GS01 binaries from {0}", downloadUrl);
            var fileContent = await httpClient.GetByteArrayAsync(downloadUrl);
            UpdateInformationFromByte(fileContent);
        }

        public static FirmwareInfo LoadFromFile(string path)
        {
            return new FirmwareInfo(null, path);
        }

        /// <summary>
        /// Re-reads the current FileName, so it needs a path; after a download FileName is null and
        /// ReadAllBytes throws.
        /// </summary>
        public void Reload()
        {
            ReadFileInformation();
        }

        private void ReadFileInformation()
        {
            var fileContent = File.ReadAllBytes(FileName);
            UpdateInformationFromByte(fileContent);
        }

        /// <summary>
        /// The file is a 4-byte length, the payload and a 4-byte CRC. For a header value of 1000,
        /// Bytes takes offsets 4 to 1003 and FileCrc32 is read at 1004, so 1008 bytes are needed. A
        /// shorter payload throws, and missing trailer bytes make ToUInt32 throw.
        /// </summary>
        private void UpdateInformationFromByte(byte[] fileContent)
        {
            if (fileContent == null)
                throw new ArgumentNullException(nameof(fileContent));
            if (fileContent.Length == 0)
                throw new ArgumentException(@"Argument is empty collection", nameof(fileContent));
            if (fileContent.Length < 8)
                throw new ArgumentException("fileContent must be at least 8 bytes", nameof(fileContent));

            var firmwareSize = (int)BitConverter.ToUInt32(fileContent, 0);
            Bytes = fileContent.Skip(FirmwareHeaderLength)
                               .Take(firmwareSize)
                               .ToArray();
            if(Bytes.Length != firmwareSize)
                throw new ArgumentException($"Data error - expected {firmwareSize} bytes, but array only has {Bytes.Length}", nameof(fileContent));
            FileCrc32 = BitConverter.ToUInt32(fileContent, FirmwareHeaderLength + firmwareSize);
            CheckFirmwareFile();
        }

        /// <summary>
        /// Size is set before the CRC comparison, but a mismatch throws before Crc32, FwSize,
        /// Version or VersionNumber change. The payload must reach past offset 512 for the
        /// fixed-offset reads.
        /// </summary>
        private void CheckFirmwareFile()
        {
            var sizeInFw = BitConverter.ToUInt32(Bytes, SizeAddressInFirmware);
            _logger.LogDebug($"GSBin file size is {Bytes.Length}bytes, FW has encoded file size {sizeInFw}bytes.");
            Size = (uint)Bytes.Length;

            var calculatedCrc = common.GsProg.Crc32.Calculate(Bytes);

            if(FileCrc32 != calculatedCrc)
                throw new FirmwareException($"Invalid CRC in file {(FileName == null ? "(downloaded)" : Path.GetFullPath(FileName))}. Calculated CRC: 0x{calculatedCrc:X}, but gsbin content claim {FileCrc32:X}");
            
            var crcInFw = BitConverter.ToUInt32(Bytes, CrcAddressInFirmware);
            _logger.LogDebug($"GSBin file has CRC 0x{calculatedCrc:X}, FW has encoded CRC 0x{crcInFw:X}.");
            Crc32 = crcInFw;
            var i = VersionStringAddressInFirmware;
            // Scans from offset 512 to the first zero byte or the end of the payload; the version
            // text is that span decoded as ASCII.
            for (; i < Bytes.Length && Bytes[i]!=0; ++i) ;
            FwSize = BitConverter.ToUInt32(Bytes, SizeAddressInFirmware);
            Version = System.Text.Encoding.ASCII.GetString(Bytes, VersionStringAddressInFirmware
                                                            , i - VersionStringAddressInFirmware);
            VersionNumber = new Version(Bytes[VersionNumberAddressInFirmware]
                , Bytes[VersionNumberAddressInFirmware + 1]
                , Bytes[VersionNumberAddressInFirmware + 2]
                , Bytes[VersionNumberAddressInFirmware + 3]);
            _logger.LogDebug(ToString());
        }

        /// <summary>
        /// Searches the working directory and then each parent for GS01*.gsbin. An empty directory
        /// moves the search up, and the first directory with any match decides the result or
        /// throws.
        /// </summary>
        public string LocateGsBinFile()
        {
            const string searchPattern = "GS01*.gsbin";
            var dirToSearch = Utility.GetCurrentDirectory();
            while(!string.IsNullOrEmpty(dirToSearch))
            {
                var gsBinFiles = Directory.GetFiles(dirToSearch, searchPattern);
                switch(gsBinFiles.Length)
                {
                    case 1:
                        var first = gsBinFiles[0];
                        var fname = Path.GetFileName(first);
                        if (fname == null)
                            throw new NotSupportedException();
                        // With a single match, a file whose name contains "production" in any case
                        // is refused unless FirmwareType is Production; any other single file is
                        // returned regardless of type.
                        if (FirmwareType != eFirmwareType.Production && fname.ToLower().Contains("production"))
                            throw new NotSupportedException($"The only located .gsbin file is {first} - and Firmware type is _not_ a production image");

                        return first;
                    case 2:
                    case 3:
                    case 4:
                        // With two to four matches, exactly one file must fit FirmwareType. The
                        // "production" test ignores case, but "SIL2" and "FullDiag" match
                        // case-sensitively. Release takes files with neither SIL2 nor production
                        // in the name.
                        try
                        {
                            Func<string,bool> isProduction = f => f.ToLower().Contains("production");
                            Func<string,bool> isSIL2 = f => f.Contains("SIL2");
                            Func<string,bool> isFullDiag = f => f.Contains("FullDiag");
                            Func<string, bool> isRelease = f => !isSIL2(f) && !isProduction(f);
                            Func<string, bool> isSIL2FullDiag = f => isSIL2(f) && isFullDiag(f);
                            switch(FirmwareType)
                            {
                                case eFirmwareType.Release:
                                    return gsBinFiles.Single(isRelease);
                                case eFirmwareType.SIL2:
                                    return gsBinFiles.Single(f => isSIL2(f) && !isFullDiag(f));
                                case eFirmwareType.SIL2FullDiag:
                                    return gsBinFiles.Single(isSIL2FullDiag);
                                case eFirmwareType.Production:
                                    return gsBinFiles.Single(isProduction);
                                case eFirmwareType.Unknown:
                                    _logger.LogWarning("FirmwareType not set (Unknown) - fallling back to SIL2FullDiag....");
                                    return gsBinFiles.Single(isSIL2FullDiag);
                                default:
                                    throw new NotSupportedException(FirmwareType.ToString());
                            }
                        }
                        catch (Exception )
                        {
                            throw new NotSupportedException($"{gsBinFiles.Length} files found matching {searchPattern} in {dirToSearch}. We are looking for files for firmware {FirmwareType}.");
                        }
                    // Reached for zero matches, which continue to the parent directory, or for
                    // five or more, which throw.
                    default:
                        if (gsBinFiles.Length > 2)
                        {
                            throw new NotSupportedException($"{gsBinFiles.Length} files found matching {searchPattern} in {dirToSearch}. We expect there to be only one file.");
                        }
                        break;
                }

                // GetParent returns null at the root, which ends the loop and leads to
                // FileNotFoundException.
                dirToSearch = Directory.GetParent(dirToSearch)?.FullName;
            }
            throw new FileNotFoundException($"Could not locate any files mathcing {searchPattern} in {Utility.GetCurrentDirectory()} or it's 'parents'");
        }

        /// <summary>
        /// Ignores Size, BootLoader, FileName and FileCrc32, and strips trailing newlines from the
        /// version text, so a file image and a device report with the same version, FwSize and
        /// Crc32 compare equal.
        /// </summary>
        public bool Equals(FirmwareInfo other)
        {

            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            var thisVersion = Version?.TrimEnd('\n');
            var otherVersion = other.Version?.TrimEnd('\n');
            return string.Equals(thisVersion, otherVersion) &&
                   FwSize == other.FwSize &&
                   Crc32 == other.Crc32;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance through this overload.
            if (obj.GetType() != GetType())
                return false;
            return Equals((FirmwareInfo)obj);
        }

        /// <summary>
        /// Hashes the same three values Equals compares, including the newline trimming, so equal
        /// instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (((Version?.TrimEnd('\n').GetHashCode() ?? 0) * 397) ^ FwSize.GetHashCode()) * 397 ^ Crc32.GetHashCode();
            }
        }

        /// <summary>
        /// The static object.Equals used here handles null operands before calling the overridden
        /// Equals.
        /// </summary>
        public static bool operator ==(FirmwareInfo left, FirmwareInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FirmwareInfo left, FirmwareInfo right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Shows Size, the payload length read, rather than FwSize.
        /// </summary>
        public override string ToString()
        {
            var fwInfo = $"Version: {Version}, Size: {Size}, Crc32: 0x{Crc32:X}, Bootloader: {BootLoader}";
            if (!string.IsNullOrEmpty(FileName))
                fwInfo = FileName + ": " + fwInfo;
            return fwInfo;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private class FirmwareException : Exception
        {
            public FirmwareException(string message)
                : base(message)
            {
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
