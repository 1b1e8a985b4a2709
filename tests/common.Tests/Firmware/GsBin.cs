using System;
using System.IO;
using System.Linq;
using System.Text;

namespace common.Tests.Firmware
{
    /// <summary>
    /// Small GS01 firmware images as the tests make them, and .gsbin files of them in a fresh temp folder (removed on
    /// dispose). An image holds its version bytes at 500, its size at 504, a CRC at 508 and its version text at 512;
    /// a .gsbin is the image's length (u32 LE), the image and its CRC-32 (u32 LE).
    /// </summary>
    public sealed class GsBin : IDisposable
    {
        public GsBin()
        {
            Folder = Path.Combine(Path.GetTempPath(), "gsbin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        /// <summary>An image of the given size (a few pages and a part of one) for the version "a.b.c.d", named by the text.</summary>
        public static byte[] Image(string text, string version, int size = 3 * 512 + 100)
        {
            // The byte cast wraps i * 7 modulo 256, so the fill is not all zeros.
            var image = Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
            version.Split('.').Select(byte.Parse).ToArray().CopyTo(image, 500);
            BitConverter.GetBytes((uint)size).CopyTo(image, 504);
            BitConverter.GetBytes(GsProg.Crc32.Calculate(image.Skip(512).ToArray())).CopyTo(image, 508);
            Encoding.ASCII.GetBytes(text + "\0").CopyTo(image, 512);
            return image;
        }

        public static byte[] File(byte[] image)
        {
            // The length prefix is not covered by the trailing CRC. Only the image is.
            return BitConverter.GetBytes((uint)image.Length).Concat(image)
                .Concat(BitConverter.GetBytes(GsProg.Crc32.Calculate(image))).ToArray();
        }

        /// <summary>Writes the bytes as a file of the folder; returns its path.</summary>
        public string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(Folder, name);
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
