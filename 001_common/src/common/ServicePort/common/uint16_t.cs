/*
 * Wraps a ushort so it can be parsed from a byte sequence, turned back into bytes, compared and
 * printed in decimal alongside a four-digit hex form. Implicit conversions to and from ushort let
 * it stand in for the plain number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.common
{
	public class uint16_t : IEquatable<uint16_t>, IByteConvertable
	{
		#region IEquatable implementation

		public bool Equals(uint16_t other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType())
			{
				// A boxed int, uint, ushort or short is compared by value after a range check, and
				// any other type is unequal. Example: a boxed int 300 equals a uint16_t holding
				// 300, while -1 or 70000 gives false.
				var i = obj as int?;
				var u = obj as uint?;
				var us = obj as ushort?;
				var s = obj as short?;
				if (!(i.HasValue || u.HasValue || us.HasValue || s.HasValue))
				{
					return false;
				}

				var o = 0;

				if (i.HasValue) o = i.Value;
				if (u.HasValue) o = (int) u.Value;
				if (us.HasValue) o = us.Value;
				if (s.HasValue) o = s.Value;

				if (o < 0 || o > ushort.MaxValue)
				{
					return false;
				}
				return Equals((uint16_t) (ushort) o);
			}

			return Equals((uint16_t) obj);
		}

		public override int GetHashCode()
		{
			return Value;
		}

		public static bool operator ==(uint16_t left, uint16_t right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(uint16_t left, uint16_t right)
		{
			return !Equals(left, right);
		}

		#endregion

		#region Construction

		public uint16_t(ushort value)
		{
			Value = value;
		}

		public uint16_t(IEnumerable<byte> value, ref int payloadIx)
		{
			// Null or empty input leaves Value at 0 and does not move payloadIx.
			if (value == null || !value.Any())
			{
				return;
			}

			Value = value.AsUint16(ref payloadIx);
		}

		/// <summary>
		/// The chained constructor runs first and stores the truncated value; the check then throws
		/// for anything above 65535, so the caller never receives that instance.
		/// </summary>
		public uint16_t(uint value) : this((ushort) value)
		{
			if (value > UInt16.MaxValue)
			{
				throw new ArgumentOutOfRangeException(nameof(value), value, "Cannot create a 16-bit value holding a value that requires more than 16 bits!");
			}
		}

		#endregion Construction

		#region Types, Constants, Donkey-work

		public ushort Value { get; set; }

		public static implicit operator uint16_t(ushort value)
		{
			return new uint16_t(value);
		}

		public static implicit operator ushort(uint16_t value)
		{
			return value.Value;
		}

		public byte[] AsBytes()
		{
			return Value.AsBytes();
		}

		#endregion

		public override string ToString()
		{
			return $"{Value}(0x{Value:X04})";
		}
	}
}
