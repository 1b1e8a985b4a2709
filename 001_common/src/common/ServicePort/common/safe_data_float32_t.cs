/*
 * Holds fixed-size byte images of values: the decoded value comes from the leading bytes, and the
 * whole image, trailing bytes included, is kept in data. safe_data_base owns the buffer, the
 * sequential parse that advances a shared index, and equality by byte content. Each subclass fixes
 * the size and how Value is decoded. The uint32 subclass can also build an image from a number,
 * storing the bitwise complement of the four value bytes after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.common
{
	abstract public class safe_data_base<T> : IEquatable<safe_data_base<T>>
	{
		protected safe_data_base(int size)
		{
			data = new byte[size];
		}

		/// <summary>
		/// Skips ix bytes, then copies exactly size bytes, adding one to ix per byte, so a caller
		/// can chain several reads on one buffer. If the input runs short it throws
		/// NotSupportedException with the whole input as hex, after ix has already moved past the
		/// bytes that were copied.
		/// </summary>
		protected safe_data_base(int size, IEnumerable<byte> bytes, ref int ix) : this(size)
		{
			var e = bytes.Skip(ix).GetEnumerator();

			for (var i = 0; i < data.Length; ++i)
			{
				if (!e.MoveNext()) throw new NotSupportedException("Not enough data reading byte {0} from {1}".SafeStringFormat(i, bytes.AsHexString()));

				data[i] = e.Current;
				++ix;
			}
		}

		public byte[] data { get; private set; }

		abstract public T Value { get; }

		#region Equality

		public override string ToString()
		{
			return $"{data.AsHexString()}";
		}

		public virtual bool Equals(safe_data_base<T> other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Compares the hex text of the full images, so two objects with the same Value but
			// different trailing bytes are not equal.
			return Equals(data.AsHexString(), other.data.AsHexString());
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((safe_data_base<T>) obj);
		}

		public override int GetHashCode()
		{
			// The hash comes from the decoded Value, which equal images always share.
			return Value.GetHashCode();
		}

		public static bool operator ==(safe_data_base<T> left, safe_data_base<T> right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(safe_data_base<T> left, safe_data_base<T> right)
		{
			return !Equals(left, right);
		}

		#endregion Equality
	}

	public class safe_data_float32_t : safe_data_base<float>
	{
		public const int ByteCount = 8;

		public safe_data_float32_t() : base(ByteCount) { }

		public safe_data_float32_t(IEnumerable<byte> bytes, ref int ix) : base(ByteCount, bytes, ref ix)
		{
		}

		public override float Value => BitConverter.ToSingle(data, 0);

		public static implicit operator float(safe_data_float32_t val) => val.Value;

		public override string ToString()
		{
			return $"{Value}";
		}
	}

	public class safe_data_uint16_t : safe_data_base<uint16_t>
	{
		public const int ByteCount = 4;

		public safe_data_uint16_t() : base(ByteCount) { }

		public safe_data_uint16_t(IEnumerable<byte> bytes, ref int ix) : base(ByteCount, bytes, ref ix)
		{
		}

		public override uint16_t Value => data.AsUint16();

		public override string ToString()
		{
			return $"{Value}(0x{Value:X04})";
		}
	}

	public class safe_data_uint32_t : safe_data_base<uint32_t>
	{
		public const int ByteCount = 8;

		public safe_data_uint32_t() : base(ByteCount) { }

		public safe_data_uint32_t(IEnumerable<byte> bytes, ref int ix) : base(ByteCount, bytes, ref ix)
		{
		}

		/// <summary>
		/// Example: a first byte of 0x12 gives data[4] = 0xED; bytes 4 to 7 hold bytes 0 to 3
		/// inverted.
		/// </summary>
		public safe_data_uint32_t(uint value) : base(ByteCount)
		{
			value.AsBytes().CopyTo(data, 0);
			for (var i = 0; i < 4; ++i)
			{
				data[i + 4] = (byte) (data[i] ^ 0xFF);
			}
		}

		public override uint32_t Value => data.AsUint32();

		public static implicit operator uint(safe_data_uint32_t val) => val.Value;

		public override string ToString()
		{
			return $"{Value}(0x{Value:X08})";
		}
	}

	public class safe_data_uint8_t : safe_data_base<uint8_t>
	{
		public const int ByteCount = 2;

		public safe_data_uint8_t() : base(ByteCount) { }

		public safe_data_uint8_t(IEnumerable<byte> bytes, ref int ix) : base(ByteCount, bytes, ref ix)
		{
		}

		public override uint8_t Value => data[0];

		public override string ToString()
		{
			return $"{Value}(0x{Value:X02})";
		}
	}
}
