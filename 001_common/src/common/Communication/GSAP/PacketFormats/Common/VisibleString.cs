/*
 * Reads and holds a GSAP length-prefixed string as its raw bytes, and compares two strings by
 * their content.
 */
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// A GSAP visible string: one length byte, then that many ASCII characters.
    /// </summary>
    public class VisibleString
    {
        public VisibleString()
        {
            Text = new List<byte>();
        }

        /// <summary>
        /// On entry i is at the length byte, and on return it is just past the text. If fewer bytes
        /// remain, Text is shorter but i still moves by the full length.
        /// </summary>
        public VisibleString(List<byte> bytes, ref int i)
        {
            int length = bytes[i++];
            Text = bytes.Skip(i).Take(length).ToList();
            i += length;
        }

        public List<byte> Text { get; }

        public override string ToString() => Text.AsAsciiText();

        public static implicit operator string(VisibleString visibleString) => visibleString?.ToString();

        public override bool Equals(object obj) => obj is VisibleString other && other.Text.SequenceEqual(Text);

        public override int GetHashCode() => ToString().GetHashCode();
    }
}
