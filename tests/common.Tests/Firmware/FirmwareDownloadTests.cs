/*
 * Flashes firmware into a simulated GS01 device with a bootloader, reached over a simulated
 * service port line, and checks the outcome through what the device reports afterwards. GsBin
 * first writes each image into a .gsbin file, because the firmware is loaded from files. The tests
 * cover keeping or replacing the running firmware, a Rev3 and a Rev2 bootloader download, the
 * bootloader helper's state after a flash, and a download with a mismatched CRC.
 */
using System;
using System.Threading.Tasks;
using common.Bootloader;
using common.ServicePort;
using common.Tests.Gs01;
using common.Utilities;
using Gs01Device;
using Xunit;

namespace common.Tests.Firmware
{
    public class FirmwareDownloadTests
    {
        // The device boots a while after the last answer of a download, as the host only then starts to wait for it.
        private static Gs01OnLine OnLine(string signature = Gs01DeviceWithBootloader.Rev3Signature)
        {
            // The Rev3 signature is the default; the Rev2 test passes the other one.
            return new Gs01OnLine(device: port => new Gs01DeviceWithBootloader(port, signature) { BootTime = TimeSpan.FromMilliseconds(300) });
        }

        [Fact]
        public async Task EnsureCorrectFirmwareLeavesTheSameFirmwareAndFlashesOther()
        {
            using (var gsBin = new GsBin())
            using (var line = OnLine())
            {
                var device = (Gs01DeviceWithBootloader)line.Device;
                var running = GsBin.Image("GS01 SIL2-GS01-3.5.1.0 running", "3.5.1.0");
                device.Install(running);
                // 2 × 512 + 7 = 1031 bytes: two full 512-byte pages and a last page of only 7
                // bytes.
                var other = GsBin.Image("GS01 SIL2-GS01-3.6.0.0 other", "3.6.0.0", 2 * 512 + 7);

                // Connecting with the running firmware as the expected one must leave the device
                // alone: no AppReset request is sent.
                await line.Gs01.ConnectAsync(expectedFirmware: gsBin.Write("GS01-running.gsbin", GsBin.File(running)));
                Assert.DoesNotContain(device.Requests, request => request.Attribute == ServicePortAttribute.AppReset);

                // A different image must be flashed, with true as the result, and the device must
                // then report the new version text and 3.6.0.0.
                Assert.True(await line.Gs01.EnsureCorrectFirmwareAsync(gsBin.Write("GS01-other.gsbin", GsBin.File(other))));
                Assert.Equal("GS01 SIL2-GS01-3.6.0.0 other", await line.Gs01.GetFwRevisionAsync());
                Assert.Equal(new Version(3, 6, 0, 0), line.Gs01.FirmwareInfo.VersionNumber);
            }
        }

        [Fact]
        public async Task ACompletedDownloadLeavesThePortWaitingForTheReset()
        {
            using (var gsBin = new GsBin())
            using (var line = OnLine())
            {
                var device = (Gs01DeviceWithBootloader)line.Device;
                device.BootloaderWait = TimeSpan.FromSeconds(30);
                // With a one-second boot time, the device has not yet booted when the download
                // returns, so the port is seen still waiting for the reset.
                device.BootTime = TimeSpan.FromSeconds(1);
                line.Gs01.ServicePort.Connect();
                device.StartBootloader();
                var firmware = FirmwareInfo.LoadFromFile(gsBin.Write("GS01-new.gsbin", GsBin.File(GsBin.Image("GS01 new", "3.6.0.0"))));
                // The download runs directly on a Rev3Bootloader, with the port already connected
                // and the device started in its bootloader.
                var bootloader = new Rev3Bootloader();
                var readyEvents = 0;
                bootloader.BootloaderReady += (sender, e) => readyEvents++;

                await bootloader.DownloadFirmwareAsync(line.Gs01.ServicePort, firmware);

                Assert.Equal(eSerialMode.WaitForReset, line.Gs01.ServicePort.SerialMode);
                // BootloaderReady is raised exactly once for the whole download.
                Assert.Equal(1, readyEvents);
            }
        }

        [Fact]
        public async Task TheBootloaderHelperReportsTheApplicationAfterAFlash()
        {
            using (var gsBin = new GsBin())
            using (var line = OnLine())
            {
                var helper = new Gs01BootloaderHelper();
                var image = GsBin.Image("GS01 SIL2-GS01-3.6.0.0 new", "3.6.0.0");
                await helper.FlashFirmwareAsync(line.Gs01, FirmwareInfo.LoadFromFile(gsBin.Write("GS01-new.gsbin", GsBin.File(image))));

                // The state is read again after the flash; the helper must then see the
                // application running the new image.
                await helper.GetStateAsync(line.Gs01.ServicePort);

                Assert.Equal(eApplicationState.Running, helper.AppState);
                Assert.Equal("GS01 SIL2-GS01-3.6.0.0 new", helper.Firmware.Version);
            }
        }

        [Fact]
        public async Task AnImageIsDownloadedThroughARev2Bootloader()
        {
            using (var gsBin = new GsBin())
            using (var line = OnLine(Gs01DeviceWithBootloader.Rev2Signature))
            {
                var device = (Gs01DeviceWithBootloader)line.Device;
                device.BootloaderWait = TimeSpan.FromSeconds(30);
                // Unlike the first tests, the device is put into its bootloader before the flash,
                // here with the Rev2 signature.
                device.StartBootloader();
                var image = GsBin.Image("GS01 SIL2-GS01-3.6.0.0 rev2", "3.6.0.0");

                await line.Gs01.FlashFirmwareAsync(FirmwareInfo.LoadFromFile(gsBin.Write("GS01-rev2.gsbin", GsBin.File(image))));

                Assert.Equal("GS01 SIL2-GS01-3.6.0.0 rev2", await line.Gs01.GetFwRevisionAsync());
            }
        }

        [Fact]
        public async Task ACrcFailureFailsTheDownload()
        {
            using (var gsBin = new GsBin())
            using (var line = OnLine())
            {
                var device = (Gs01DeviceWithBootloader)line.Device;
                device.BootloaderWait = TimeSpan.FromSeconds(30);
                device.StartBootloader();
                var firmware = FirmwareInfo.LoadFromFile(gsBin.Write("GS01-crc.gsbin", GsBin.File(GsBin.Image("GS01 crc", "3.6.0.0"))));
                // Flipping the lowest bit makes FileCrc32 differ from the CRC of the image; the
                // download must fail with FirmwareDownloadException exactly.
                firmware.FileCrc32 ^= 1;

                await Assert.ThrowsAsync<FirmwareDownloadException>(() => line.Gs01.FlashFirmwareAsync(firmware));
            }
        }
    }
}
