using System;
using System.Threading.Tasks;
using BuildServerStandIn;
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
                Assert.Equal((uint)image.Length, firmware.Size);
                Assert.Equal((uint)image.Length, firmware.FwSize);
                Assert.Equal(BitConverter.ToUInt32(image, 508), firmware.Crc32);
                Assert.Equal(image, firmware.Bytes);
            }
        }

        [Fact]
        public async Task ACorruptedGsBinIsRefused()
        {
            var corrupted = GsBin.File(GsBin.Image("GS01 SIL2-GS01-3.6.0.0 test", "3.6.0.0"));
            corrupted[600] ^= 0xFF;
            using (var gsBin = new GsBin())
            using (var server = new BuildServer())
            {
                var inFile = Assert.ThrowsAny<Exception>(() => FirmwareInfo.LoadFromFile(gsBin.Write("GS01-test.gsbin", corrupted)));
                Assert.Contains("Invalid CRC", inFile.Message);

                server.AddBuild("GS01", ("GS01-test.gsbin", corrupted));
                var downloaded = await Assert.ThrowsAnyAsync<Exception>(() => new FirmwareInfo().DownloadFirmwareAsync(new Uri(server.BuildUrl("GS01", 1), "artifact/GS01-test.gsbin")));
                Assert.Contains("Invalid CRC", downloaded.Message);
            }
        }
    }
}
