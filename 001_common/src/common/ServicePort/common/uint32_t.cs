/*
 * Wraps a uint for parsing from a byte sequence, converting back to bytes, ordering and printing
 * in decimal alongside an eight-digit hex form. Unlike uint16_t, Equals(object) accepts only
 * another uint32_t.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.common
{
	public class uint32_t : IEquatable<uint32_t>, IByteConvertable, IComparable<uint32_t>
	{
		#region IEquatable implementation

		public bool Equals(uint32_t other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((uint32_t) obj);
		}

		public override int GetHashCode()
		{
			// Equal values give equal hashes, since the hash is taken straight from Value.
			return (int) Value;
		}

		// Implement IByteConvertable
		public byte[] AsBytes()
		{
			return Value.AsBytes();
		}

		public static bool operator ==(uint32_t left, uint32_t right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(uint32_t left, uint32_t right)
		{
			return !Equals(left, right);
		}

		#endregion IEquatable implementation

		#region Construction

		public uint32_t(uint value)
		{
			Value = value;
		}

		/// <summary>
		/// Null or empty input leaves Value at 0 and payloadIx where it was.
		/// </summary>
		public uint32_t(IEnumerable<byte> value, ref int payloadIx)
		{
			if (value == null || !value.Any())
			{
				return;
			}

			Value = value.AsUint32(ref payloadIx);
		}

		#endregion Construction

		#region Constant and Donkey-work

		public uint Value { get; set; }

		public static implicit operator uint32_t(uint value)
		{
			return new uint32_t(value);
		}

		/// <summary>
		/// Null throws ArgumentNullException here; the uint? conversion below carries null through
		/// instead.
		/// </summary>
		public static implicit operator uint(uint32_t value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}
			return value.Value;
		}

		public static implicit operator uint?(uint32_t value)
		{
			return value?.Value;
		}

		/// <summary>
		/// Orders by the wrapped number, so sorting uint32_t instances matches sorting their uint
		/// values.
		/// </summary>
		public int CompareTo(uint32_t other)
		{
			return Value.CompareTo(other.Value);
		}

		#endregion

		public override string ToString()
		{
			return $"{Value}(0x{Value:X08})";
		}
	}
}
