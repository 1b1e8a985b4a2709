/*
 * Polls a device's remaining battery energy over the gateway once an hour. Each good reply's raw
 * day count becomes a group text, and the change callback fires only when that text differs. Run
 * starts the timer, whose first read fires immediately, and Dispose releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Utilities;


namespace common.Communication.Gateway
{
	public class BatteryHandler : IDisposable
	{
		private readonly IGateway _gw;
		private readonly Action _afterBatteryUpdated;
		private Timer _t;
		private readonly IDevice _device;
		private string _batteryLeft;

		private readonly Logger _logger = new Logger("BatteryHandler");

		public BatteryHandler(IGateway gw, IDevice device, Action afterBatteryUpdated)
		{
			_gw = gw;
			_device = device;
			_afterBatteryUpdated = afterBatteryUpdated;
		}

		public string BatteryLeft
		{
			get => _batteryLeft;
			set
			{
				// The early return on equal values means the callback runs only on an actual
				// change, including the first non-null value.
				if (_batteryLeft == value)
				{
					return;
				}

				_batteryLeft = value;
				_afterBatteryUpdated();
			}
		}

		public void Run()
		{
			// Set a timer for Reading the baterry
			_t = new Timer(
				async _ => await UpdateBatteryCallback(),
				null, 0, (int)TimeSpan.FromMinutes(60).TotalMilliseconds);
		}

		private async Task UpdateBatteryCallback()
		{
			IGsResponseDataExecuteOrRead res = null;
			try
			{
				// Time out is calculated to be 4 minuttes so that it gets in before the next call to this async method
				var token = new CancellationTokenSource(TimeSpan.FromMinutes(4)).Token;

				// When disconnected, no read is made, res stays null and the check below returns
				// without touching BatteryLeft.
				if (_gw.IsConnected)
				{
					res = await _gw.IsaReadAsync(_device, eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.EnergyLeftMirror, 0, 0, token);
				}
			}
			catch (Exception _e)
			{
				// Handler offline or timeout
				_logger.LogDebug($"Not able to read battery - will retry in a couple of minutes. Ex: {_e}");
				// Any failure, including cancellation after four minutes, is logged and the
				// previous value is kept until the next hourly tick.
				return;
			}

			// A usable reply is exactly two data bytes with success feedback; anything else leaves
			// the last value in place.
			if (res == null || res.Data.Count != 2 || res.ServiceFeedbackCode != eServiceFeedbackcode.SfcSuccess)
			{
				// bad read. not handled
				return;
			}

			BatteryLeft = BatteryParser.GetBatteryText(res.Data.AsUint16(0, true));
		}

		public void Dispose()
		{
			_t.Dispose();
		}

		#region Battery parser

		public static class BatteryParser
		{
			private const uint MAX_DAYS_LEFT = 730;
			private const uint LINE_POWERED = 32767;
			private const uint NUMBER_OF_GROUPS = 10;
			private const uint NUMBER_PER_GROUP = 73;

			public static string GetBatteryText(int batteryDaysLeft)
			{
				const int SAFEMARGINS = 4;
				// Days 726 to 730 give "10" and 32767 gives "Line". Otherwise the result is (days
				// + 4) / 73 + 1, so 100 days gives 104 / 73 = 1, hence "2", and 0 days gives "1".
				if (MAX_DAYS_LEFT >= batteryDaysLeft && batteryDaysLeft >= (MAX_DAYS_LEFT - SAFEMARGINS))
				{
					return "10";
				}

				if (batteryDaysLeft == LINE_POWERED)
				{
					return "Line";
				}

				var group = (batteryDaysLeft + SAFEMARGINS) / NUMBER_PER_GROUP;
				return ((group + 1)).ToString("D");
			}
		}

        #endregion

    }
}
