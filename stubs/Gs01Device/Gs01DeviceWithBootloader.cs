// Test stand-in for a GS01 with its bootloader: the device of Gs01Device, whose reset starts the bootloader. A Rev3
// bootloader announces itself (bootloader reset, then boot complete of its service port); a '?' is answered with the
// signature line (Rev3 "GS01 Bootloader v0.3" and a ready frame, Rev2 "GS01 Bootloader v0.2", text only) and keeps
// the bootloader; left unasked for BootloaderWait it starts the application. A download is 'F' and the image size
// (u32 LE), the image in pages of 512 bytes (the last page holding the rest), then the image's CRC-32 (u32 LE); each
// step is acknowledged ('o' Rev3, 'R' Rev2). A matching CRC is acknowledged too: the device keeps the image and boots
// into it, and then reports the image's version (text at 512, version bytes at 500), size (504) and CRC (508). A CRC
// that does not match is answered 'E' and the bootloader starts again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using common.ServicePort;
using common.ServicePort.Messages;

namespace Gs01Device
{
    public class Gs01DeviceWithBootloader : Gs01Device
    {
        public const string Rev2Signature = "GS01 Bootloader v0.2";
        public const string Rev3Signature = "GS01 Bootloader v0.3";

        private const int PageSize = 512;
        private const int VersionTextLength = 64;       // version_info: firmware_version char[64], sw_length, sw_crc32,
        private const int BootloaderVersionAt = 72;     // bootloader_version char[64], version[4]
        private const int VersionNumberAt = 136;

        private enum Step { Waiting, Size, Image, Crc }

        private readonly object _bootSync = new object();
        private readonly List<byte> _download = new List<byte>();
        private bool _inBootloader;
        private bool _asked;
        private int _starts;
        private Step _step;
        private uint _size;

        /// <param name="signature">Rev3Signature or Rev2Signature; the application reports a Rev2 bootloader as "".</param>
        public Gs01DeviceWithBootloader(string port, string signature = Rev3Signature)
            : base(port)
        {
            Signature = signature;
            if (IsRev2)
                SetVersionText(BootloaderVersionAt, "");
            Handle(ServicePortAttribute.AppReset, request =>
            {
                Send(request.Attribute, eServicePortOperation.Ack);
                Task.Delay(BootTime).ContinueWith(_ => StartBootloader());
            });
        }

        public string Signature { get; }

        /// <summary>How long the bootloader waits for a '?' before it starts the application.</summary>
        public TimeSpan BootloaderWait { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>The image last installed.</summary>
        public byte[] Image { get; private set; }

        private bool IsRev2 => Signature == Rev2Signature;

        private string Ok => IsRev2 ? "R" : "o";

        /// <summary>Starts the bootloader, as after a reset.</summary>
        public void StartBootloader()
        {
            int start;
            lock (_bootSync)
            {
                _inBootloader = true;
                _asked = false;
                _step = Step.Waiting;
                start = ++_starts;
            }
            if (!IsRev2)
            {
                var version = Encoding.ASCII.GetBytes(Signature);
                Publish(ServicePortAttribute.BootLoaderReset, version);
                Publish(ServicePortAttribute.BootComplete, version);
            }
            Task.Delay(BootloaderWait).ContinueWith(_ =>
            {
                lock (_bootSync)
                    if (start != _starts || _asked || !_inBootloader)
                        return;
                StartApplication();
            });
        }

        /// <summary>Puts the image on the device: its version (text, size, CRC, number) is what the device reports.</summary>
        public void Install(byte[] image)
        {
            var text = image.Skip(PageSize).TakeWhile(b => b != 0).Take(VersionTextLength - 1);
            SetVersionText(0, Encoding.ASCII.GetString(text.ToArray()));
            var version = Get(ServicePortAttribute.VersionAttribute);
            Array.Copy(image, 504, version, VersionTextLength, 8);
            Array.Copy(image, 500, version, VersionNumberAt, 4);
            Set(ServicePortAttribute.VersionAttribute, version);
            Image = image.ToArray();
        }

        private void SetVersionText(int at, string text)
        {
            var version = Get(ServicePortAttribute.VersionAttribute);
            Array.Clear(version, at, VersionTextLength);
            Encoding.ASCII.GetBytes(text).CopyTo(version, at);
            Set(ServicePortAttribute.VersionAttribute, version);
        }

        private void StartApplication()
        {
            lock (_bootSync)
                _inBootloader = false;
            if (!IsRev2)
                Publish(ServicePortAttribute.Get("BOOTLOADER_ATTRIBUTE_APP_START"));
            Boot();
        }

        /// <summary>In the bootloader the bytes are its commands and the download; else frames to the application.</summary>
        protected override void Receive(byte[] bytes)
        {
            lock (_bootSync)
            {
                if (_inBootloader)
                {
                    foreach (var b in bytes)
                        Take(b);
                    return;
                }
            }
            base.Receive(bytes);
        }

        private void Take(byte b)
        {
            switch (_step)
            {
                case Step.Waiting:
                    if (b == '?')
                    {
                        _asked = true;
                        SendText(Signature + "\r\n");
                        if (!IsRev2)
                            Publish(ServicePortAttribute.BootLoaderReady, Encoding.ASCII.GetBytes(Signature));
                    }
                    else if (b == 'F')
                    {
                        _download.Clear();
                        _step = Step.Size;
                    }
                    break;
                case Step.Size:
                    _download.Add(b);
                    if (_download.Count < 4)
                        break;
                    _size = BitConverter.ToUInt32(_download.ToArray(), 0);
                    _download.Clear();
                    _step = Step.Image;
                    SendText(Ok);
                    break;
                case Step.Image:
                    _download.Add(b);
                    if (_download.Count == _size)
                        _step = Step.Crc;
                    if (_download.Count == _size || _download.Count % PageSize == 0)
                        SendText(Ok);
                    break;
                case Step.Crc:
                    _download.Add(b);
                    if (_download.Count < _size + 4)
                        break;
                    var image = _download.Take((int)_size).ToArray();
                    var crc = BitConverter.ToUInt32(_download.ToArray(), (int)_size);
                    _step = Step.Waiting;
                    if (crc != Crc32(image))
                    {
                        SendText("E");
                        Task.Delay(BootTime).ContinueWith(_ => StartBootloader());
                        break;
                    }
                    SendText(Ok);
                    Task.Delay(BootTime).ContinueWith(_ =>
                    {
                        Install(image);
                        StartApplication();
                    });
                    break;
            }
        }

        // CRC-32 as IEEE 802.3 (reflected polynomial 0xEDB88320, initial and final value 0xFFFFFFFF)
        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
