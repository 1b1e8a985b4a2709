/*
 * Wraps a small settings byte array and exposes bit fields of it: byte 0 packs two 4-bit offsets,
 * and byte 1 packs a 4-bit repeat offset with an enabled flag and a valid flag. Every property
 * reads and writes the one backing array in place, so setters change what AsBytes returns.
 * Equality and hashing compare bytes 0 and 1 by value.
 */
using common.ServicePort;
using common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace common.Communication
{
    public class BlindspotSettings : IByteConvertable, IEquatable<BlindspotSettings>
    {
        /// <summary>
        /// Default kept when no data is given; the field initializer builds a new array for each
        /// instance, so setters on one default instance never affect another.
        /// </summary>
        private readonly byte[] _value = new byte[] { 0x44, 0x43 };
        private const byte VALID_MASK = 0x80;
        private const byte ENABLED_MASK = 0x40;
        private const byte LOWER_OFFSET_MASK = 0x0F;
        private const byte UPPER_OFFSET_MASK = 0xF0;
        /// <summary>
        /// REPEAT_MASK has the same value as LOWER_OFFSET_MASK but applies to byte 1 instead of
        /// byte 0.
        /// </summary>
        private const byte REPEAT_MASK = 0x0F;

        public BlindspotSettings(ushort blindspot)
        {
            _value = blindspot.AsBytes();
        }

        public BlindspotSettings(IEnumerable<byte> data = null)
        {
            if (data == null)
            {
                // keep default
                return;
            }

            _value = data.ToArray();
            // Any length other than two throws, including an empty sequence, so the index reads
            // below stay in range for data built here.
            if (_value.Length != 2)
            {
                throw new System.NotSupportedException($"Tried to create a blindspotsettings from data {_value.AsHexVerbose()}");
            }
        }

        public byte lower_offset
        {
            // Example: byte 0 of 0x5A gives lower_offset 10 and upper_offset 5.
            get { return (byte)(_value[0] & LOWER_OFFSET_MASK); }
            // Keeps the high nibble and stores only the low 4 bits of value, so setting 0x13
            // stores 3.
            set { _value[0] = (byte)((_value[0] & (~LOWER_OFFSET_MASK)) | (value & LOWER_OFFSET_MASK)); }
        }

        public byte upper_offset
        {
            get { return (byte)((_value[0] & UPPER_OFFSET_MASK) >> 4); }
            // Shifts before masking, so bits above the fourth are dropped: setting 0x1F stores 0xF
            // in the high nibble.
            set { _value[0] = (byte)((_value[0] & (~UPPER_OFFSET_MASK)) | ((value << 4) & UPPER_OFFSET_MASK)); }
        }

        public byte repeat_offset
        {
            get { return (byte)(_value[1] & REPEAT_MASK); }
            // Bits 0x30 of byte 1 belong to no property and are left unchanged by every setter.
            set { _value[1] = (byte)((_value[1] & (~REPEAT_MASK)) | (value & REPEAT_MASK)); }
        }

        public bool enabled
        {
            get { return (_value[1] & ENABLED_MASK) != 0x00; }
            set
            {
                if (value)
                {
                    _value[1] |= ENABLED_MASK;
                }
                else
                {
                    _value[1] = (byte)(_value[1] & (~ENABLED_MASK));
                }
            }
        }

        public bool valid
        {
            get { return (_value[1] & VALID_MASK) != 0x00; }
            set
            {
                if (value)
                {
                    _value[1] |= VALID_MASK;
                }
                else
                {
                    _value[1] = (byte)(_value[1] & ~VALID_MASK);
                }
            }
        }

        public byte[] AsBytes()
        {
            // Returns the backing array itself, so writes through it change this object and its
            // hash.
            return _value;
        }

        public override string ToString()
        {
            string ret = string.Format("{0}:Value: {1},", GetType().Name, _value.AsHexString());
            // The offsets and the enabled state are printed only while the valid bit is set.
            if (valid)
            {
                return ret + string.Format("{0} lower_offset: {1}, upper_offset: {2}, repeat_offset: {3}", enabled ? "enabled" : "disabled", lower_offset, upper_offset, repeat_offset);
            }
            else
            {
                return ret;
            }
        }

        public bool Equals(BlindspotSettings other)
        {
            // This goes through the overloaded ==, which uses static object.Equals, so it does not
            // recurse and is true only when other is null.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(_value[0], other._value[0]) && Equals(_value[1], other._value[1]);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BlindspotSettings)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A byte's hash is its value: bytes 0x01 and 0x02 give 397 ^ 2 = 399. The hash
                // follows the mutable bytes, so it changes after any setter.
                return ((_value[0].GetHashCode()) * 397) ^ (_value[1].GetHashCode());
            }
        }

        public static bool operator ==(BlindspotSettings left, BlindspotSettings right)
        {
            // Static object.Equals returns early when either side is null and otherwise calls the
            // Equals(object) override.
            return Equals(left, right);
        }

        public static bool operator !=(BlindspotSettings left, BlindspotSettings right)
        {
            return !Equals(left, right);
        }
    }

}
