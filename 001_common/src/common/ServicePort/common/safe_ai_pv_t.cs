/*
 * Parses a process value stored twice in a row, first a normal copy and then an inverted copy,
 * each read as an ai_pv_t from the same buffer and index. Value, Status, text and equality all
 * come from the normal copy only. safe_ai_pv_timed_t reads such a pair and then a
 * safe_data_uint32_t timestamp right after it, so the index passed in must point at the first byte
 * of the pair.
 */
using System;

namespace common.ServicePort.common
{
	public class safe_ai_pv_t : IEquatable<safe_ai_pv_t>
	{
		/// <summary>
		/// Two ai_pv_t images back to back.
		/// </summary>
		static public int ByteCount => ai_pv_t.ByteCount * 2;

		public readonly ai_pv_t normal;
		public readonly ai_pv_t inverted;

		/// <summary>
		/// Reads normal first, then inverted. Each call advances ix past its own bytes, so the
		/// order of the two reads matters.
		/// </summary>
		public safe_ai_pv_t(byte[] bytes, ref int ix)
		{
			normal = new ai_pv_t(bytes, ref ix);
			inverted = new ai_pv_t(bytes, ref ix);
		}

		/// <summary>
		/// Only normal is set here; inverted stays null.
		/// </summary>
		public safe_ai_pv_t(ai_pv_t normal)
		{
			this.normal = normal;
		}

		public float Value => normal.value;

		public Communication.ISA100.Generic.Isa100StatusByte Status => normal.status;

		public override string ToString()
		{
			return normal?.ToString() ?? "normal is null!!";
		}

		#region Equality

		public bool Equals(safe_ai_pv_t other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Equals(normal, other.normal);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((safe_ai_pv_t) obj);
		}

		public override int GetHashCode()
		{
			return normal?.GetHashCode() ?? 0;
		}

		public static bool operator ==(safe_ai_pv_t left, safe_ai_pv_t right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(safe_ai_pv_t left, safe_ai_pv_t right)
		{
			return !Equals(left, right);
		}

		#endregion Equality
	}

	public class safe_ai_pv_timed_t
	{
		public safe_ai_pv_t ai_pv;
		public safe_data_uint32_t timestamp;

		public safe_ai_pv_timed_t(byte[] rawBytes, ref int parseIx)
		{
			ai_pv = new safe_ai_pv_t(rawBytes, ref parseIx);
			timestamp = new safe_data_uint32_t(rawBytes,ref parseIx);
		}
	}
}
