using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using common.Properties;

namespace common.Diagnostics
{
	/// <summary>
	/// A class to hold the 4 different 'count' values. 
	/// These are the snapshot count,the hourly rolling count,daily rolling count, and monthly rolling count.
	/// </summary>
	public class DiagnosticCount : INotifyPropertyChanged
	{
		#region Public members

		public byte HourlyCnt { get; set; }
		public byte DailyCnt { get; set; }
		public byte MonthlyCnt { get; set; }
		/// <summary>
		/// A default instance starts with SnapshotCnt at 1, so its Total is 1 rather than 0.
		/// </summary>
		public byte SnapshotCnt { get; set; } = 0x01;
		/// <summary>
		/// The sum is an int, so four bytes cannot wrap; the largest Total is 4 × 255 = 1020.
		/// </summary>
		public int Total => SnapshotCnt + HourlyCnt + DailyCnt + MonthlyCnt;
		#endregion

		#region Constructors
		public DiagnosticCount([NotNull]List<byte> list)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}
			// Only the first three bytes are read, and any extra bytes are ignored. SnapshotCnt
			// keeps its default of 1.
			if (list.Count<3)
			{
				throw new ArgumentException(string.Format("{0}. Need 3 bytes - Got: {1}", nameof(DailyCnt), list.Count));
			}

			var parseIx = 0;
			// The wire order is hourly, then daily, then monthly.
			HourlyCnt  = list[parseIx++];
			DailyCnt   = list[parseIx++];
			MonthlyCnt = list[parseIx];
		}

		public DiagnosticCount()
		{
			
		}

		public DiagnosticCount(byte hrs, byte day, byte mon, byte snap = 1)
		{
			HourlyCnt = hrs;
			DailyCnt = day;
			MonthlyCnt = mon;
			SnapshotCnt = snap;
		}

		#endregion

		public override string ToString()
		{
			return $"S:{SnapshotCnt}|H:{HourlyCnt}|D:{DailyCnt}|M:{MonthlyCnt} (Tot:{Total})";
		}
		#region Property Helpers

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Generic PropertyChangedEventArgs enabling class
		/// </summary>
		/// <param name="propertyName">The name of the relevant property being changed</param>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
