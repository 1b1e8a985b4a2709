/*
 * Base for fixed-length addresses stored as a byte list, where each subclass declares its length
 * and the byte-taking constructor checks the count at once. Equality, hashing and ToString all go
 * through the hex string of the bytes, so two addresses match only when they share a runtime type
 * and contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// Base for 64 and 128 bit long addresses
    /// </summary>
    public abstract class AddressBase : List<byte>
    {
        protected abstract int NumberOfBytes { get; }

        protected AddressBase(IEnumerable<byte> bytes) : base(bytes) { CheckParameters(); }

        protected void CheckParameters()
        {
            // Throws when the count differs from the subclass length, e.g. 7 bytes given to an
            // 8-byte address; the message shows the bytes as hex.
            if (Count != NumberOfBytes)
                throw new ArgumentException(string.Format("Must be {0} bytes, was {1}", NumberOfBytes, ExtensionMethods.AsHexString(this)));
        }

        /// <summary>
        /// Fills 16 zero bytes whatever the subclass length, and does not call CheckParameters.
        /// </summary>
        protected AddressBase() : base(Enumerable.Repeat((byte)0, 16)) { }

        public override string ToString()
        {
            return this.AsHexString();
        }
        private bool Equals(AddressBase other)
        {
            return other != null && other.AsHexString() == this.AsHexString();
        }

        /// <summary>
        /// Overidden to compare adresses (otherwise compares List of bytes)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Different subclasses never compare equal, even with identical bytes.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AddressBase)obj);
        }

        public override int GetHashCode()
        {
            return this.AsHexString().GetHashCode();
        }

        public static bool operator ==(AddressBase left, AddressBase right)
        {
            // Resolves to object.Equals(object, object): two nulls give true, one null gives
            // false, otherwise the override runs.
            return Equals(left, right);
        }

        public static bool operator !=(AddressBase left, AddressBase right)
        {
            return !Equals(left, right);
        }
    }
}
