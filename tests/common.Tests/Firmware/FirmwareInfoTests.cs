/*
 * Checks that FirmwareInfo reads a .gsbin file made by GsBin, that the firmware a device reports
 * in its version message equals the one read from the file, and that a corrupted file is refused
 * both from disk and as a build server download.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using BuildServerStandIn;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;
using Xunit;

namespace common.Tests.Firmware
{
    public class FirmwareInfoTests
    {
        [Fact]
        public void AGsBinIsRead()
        {
            using (var gsBin = new GsBin())
            {
                var image = GsBin.Image("GS01 SIL2-GS01-3.6.0.0 test", "3.6.0.0");

                var firmware = FirmwareInfo.LoadFromFile(gsBin.Write("GS01-test.gsbin", GsBin.File(image)));

                Assert.Equal("GS01 SIL2-GS01-3.6.0.0 test", firmware.Version);
                Assert.Equal(new Version(3, 6, 0, 0), firmware.VersionNumber);
                // The size stored at 504 and the .gsbin length prefix hold the same value here, so
                // Size and FwSize both equal the image length.
                Assert.Equal((uint)image.Length, firmware.Size);
                Assert.Equal((uint)image.Length, firmware.FwSize);
                // Crc32 is the CRC stored in the image at 508, not the .gsbin's trailing one.
                Assert.Equal(BitConverter.ToUInt32(image, 508), firmware.Crc32);
                Assert.Equal(image, firmware.Bytes);
            }
        }

        [Fact]
        public void TheDevicesReportOfAGsBinsFirmwareFindsItInASet()
        {
            using (var gsBin = new GsBin())
            {
                var image = GsBin.Image("GS01 SIL2-GS01-3.6.0.0 test", "3.6.0.0");
                var fromFile = FirmwareInfo.LoadFromFile(gsBin.Write("GS01-test.gsbin", GsBin.File(image)));
                var versionInfo = new byte[140];  // firmware_version[64], sw_length, sw_crc32, bootloader_version[64], version[4]
                Encoding.ASCII.GetBytes(fromFile.Version).CopyTo(versionInfo, 0);
                // Image bytes 504 to 511, its size and CRC, become sw_length and sw_crc32 at 64.
                Array.Copy(image, 504, versionInfo, 64, 8);
                // The four version bytes at 500 become version at 136; bootloader_version stays
                // zero.
                Array.Copy(image, 500, versionInfo, 136, 4);

                var fromDevice = new ServicePortVersionMessage(versionInfo) { Operation = eServicePortOperation.Ack }.FirmwareInfo;

                Assert.Equal(fromFile, fromDevice);
                // Finding the device's info in a HashSet needs equal hash codes as well as Equals.
                Assert.Contains(fromDevice, new HashSet<FirmwareInfo> { fromFile });
            }
        }

        [Fact]
        public async Task ACorruptedGsBinIsRefused()
        {
            var corrupted = GsBin.File(GsBin.Image("GS01 SIL2-GS01-3.6.0.0 test", "3.6.0.0"));
            // File offset 600 is image offset 596 after the 4-byte length prefix, past 512, so
            // both the image's own CRC and the file's CRC cover the changed byte.
            corrupted[600] ^= 0xFF;
            using (var gsBin = new GsBin())
            using (var server = new BuildServer())
            {
                var inFile = Assert.ThrowsAny<Exception>(() => FirmwareInfo.LoadFromFile(gsBin.Write("GS01-test.gsbin", corrupted)));
                Assert.Contains("Invalid CRC", inFile.Message);

                server.AddBuild("GS01", ("GS01-test.gsbin", corrupted));
                // The same bytes served as a build artifact must be refused the same way when
                // downloaded.
                var downloaded = await Assert.ThrowsAnyAsync<Exception>(() => new FirmwareInfo().DownloadFirmwareAsync(new Uri(server.BuildUrl("GS01", 1), "artifact/GS01-test.gsbin")));
                Assert.Contains("Invalid CRC", downloaded.Message);
            }
        }
    }
}
