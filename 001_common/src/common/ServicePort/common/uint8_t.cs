using System;
using System.Collections.Generic;
using System.Linq;
using common.Properties;
using common.Utilities;

namespace common.ServicePort.common
{
	public class uint8_t : IEquatable<uint8_t>, IByteConvertable
	{
		#region IEquatable implementation

		public bool Equals(uint8_t other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null)) return false;
			if (ReferenceEquals(this, obj)) return true;

			// A boxed byte compares by value. Other numeric types compare unequal.
			if (obj is byte)
			{
				return Equals(new uint8_t((byte) obj));
			}

			if (obj.GetType() != GetType()) return false;
			return Equals((uint8_t) obj);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public static bool operator ==(uint8_t left, uint8_t right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(uint8_t left, uint8_t right)
		{
			return !Equals(left, right);
		}

		#endregion IEquatable implementation

		#region Construction

		public uint8_t(byte value)
		{
			Value = value;
		}

		public uint8_t(IReadOnlyList<byte> buffer, ref int payloadIx)
		{
			// If the buffer is null or the index is past its end, Value stays 0 and payloadIx does
			// not move.
			if (buffer == null || buffer.Count <= payloadIx)
			{
				return;
			}
			Value = buffer[payloadIx];
			++payloadIx;
		}

		#endregion Construction

		#region Types, Constants, Donkey-work

		public byte Value { get; set; }

		//Temporary conversion for old API fragments requiring bytes and byte arrays
		public byte[] AsBytes()
		{
			// The result always holds exactly one byte.
			return new []{Value};
		}

		public static implicit operator uint8_t(byte value)
		{
			return new uint8_t(value);
		}

		public static implicit operator byte([NotNull]uint8_t value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}
			return value.Value;
		}

		/// <summary>
		/// Provide a mechanism to construct an instance (or array) of this
		/// based on enumerable (or null).
		/// </summary>
		/// <param name="payloadIx">The index into the data array (updated as bytes are read)</param>
		/// <param name="data">Buffer containing the bytes that form the representation of an instance (or instance array)</param>
		/// <param name="isArray">True to indicate that an array of data elements is to be acquired from the supplied data</param>
		/// <param name="elementCount">The number of elements expected, will use all available data if an instance is not supplied</param>
		/// <returns>An instance or array of instances constructed using the supplied data (or null)</returns>
		public static object Parse(ref int payloadIx, IReadOnlyList<byte> data, bool isArray, int? elementCount)
		{
			// The array branch returns an IEnumerable<uint8_t>, while the other branch returns a
			// single uint8_t. Callers must cast to match isArray.
			if (isArray)
			{
				IEnumerable<uint8_t> array = new List<uint8_t>();
				if (data == null)
				{
					// With no data, a count gives that many zero elements. Without a count the
					// result is an empty list. payloadIx is unchanged in both cases.
					if (elementCount.HasValue)
					{
						array = Enumerable.Range(0, elementCount.Value).Select(i => new uint8_t(0)).ToArray();
					}
				}
				else
				{
					if (!elementCount.HasValue)
					{
						// With no count, all bytes from payloadIx to the end are taken.
						elementCount = data.Count - payloadIx;
					}
					array = data.Skip(payloadIx).Take(elementCount.Value).Select(b => new uint8_t(b)).ToList();
					// The index advances by the requested count even when fewer bytes remain. For
					// example, with 4 bytes, index 2 and count 5, two elements come back and the
					// index becomes 7.
					payloadIx += elementCount.Value;
				}
				return array;
			}
			// elementCount is ignored here, and at most one byte is read.
			return new uint8_t(data, ref payloadIx);
		}

		#endregion

		public override string ToString()
		{
			// Only the hex form is shown, e.g. 10 prints as "0x0A".
			return $"0x{Value:X02}";
		}
	}
}
