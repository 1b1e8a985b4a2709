using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using common.Communication.DataFormat;
using common.ServicePort.common;
using common.ServicePort.communication;
using common.Utilities;

namespace common.Diagnostics
{
	/// <summary>
	/// PrettyPrinter is a class containing a collection of class methods for multi-type prettyprinting
	/// </summary>
	public class PrettyPrinter
	{
		/// <summary>
		/// Generic pretty printing as a string
		/// </summary>
		/// <param name="value">Object to pretty-print</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(object value)
		{
			// Overloads are picked by the compile-time type. For example, a uint16_t passed as
			// object lands here and prints "5(0x0005)" instead of "5". A null value throws.
			return value.ToString();
		}

		/// <summary>
		/// Pretty-prints a byte sequence as hex
		/// </summary>
		/// <param name="value">Object to pretty-print</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(IEnumerable<byte> value)
		{
			return value.AsHexString("{1}", "");
		}

		/// <summary>
		/// Pretty-prints a byte sequence as hex
		/// </summary>
		/// <param name="value">Object to pretty-print</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(IEnumerable<uint8_t> value)
		{
			return value.AsHexString("{1}");
		}

		/// <summary>
		/// Prettyprint an unsigned 16-bit integer
		/// </summary>
		/// <param name="value">value to pretty-print</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(uint16_t value)
		{
			// The invariant culture keeps the digits free of culture-specific formatting.
			return value.Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Prettyprint an unsigned 32-bit integer
		/// </summary>
		/// <param name="value">value to pretty-print</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(uint32_t value)
		{
			return value.Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Prettyprint a signed 32-bit integer
		/// </summary>
		/// <param name="value">value to pretty-print</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(int32_t value)
		{
			return value.Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Prettyprint one of the two WirelessHart device diagnostic status bytes
		/// </summary>
		/// <param name="value">WciDiagStatus - response status payload</param>
		/// <returns>String representation of the value</returns>
		public static string PrettyPrint(WciDiagStatus value)
		{
			// The bytes from AsBytes are reversed and parsed into a new WciDiagStatus. The flags
			// and raw text are printed from that copy, not from the value passed in.
			var list = value.AsBytes().ToList();
			list.Reverse();
			var ix = 0;
			var diag = new WciDiagStatus(list, ref ix);
			// A flags enum prints as "A, B". The replace turns that into "A & B".
			return string.Format("Flags:{0}|Raw:{1}", diag.Diag.ToString().Replace(",", " &"), diag.RawAsText);
		}

		public static string PrettyPrint(ai_pv_t value)
		{
			// F1 with the invariant culture gives one decimal place and a point separator, e.g.
			// 12.345 prints as "12.3".
			return string.Format("Status:{0}|Value:{1}", value.status, value.value.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
		}

		public static string PrettyPrint(v_min_max_t value)
		{
			// D3 works only with integer Min/Max. It pads to at least three digits (7 prints as
			// "007") and never shortens longer values.
			return string.Format("min:{0}|max:{1}", value.Min.ToString("D3", System.Globalization.CultureInfo.InvariantCulture), value.Max.ToString("D3", System.Globalization.CultureInfo.InvariantCulture));
		}

		public static string PrettyPrint(utils_f_statistics_t value)
		{
			return value.ToString();
		}
	}
}
