/*
 * Classifies a device's latest readings into a single alarm state. It checks staleness first, then
 * the high-high and high gas limits, then low battery, then NaN readings, and returns the first
 * match.
 */
namespace common.Communication.Gateway
{
	public class AlarmHandler
	{
        private readonly IAlarmRelevantDetails _alarmRelevantDetails;
        private double _alarmLevelH;
        private double _alarmLevelHh;

		public AlarmHandler(IAlarmRelevantDetails alarmRelevantDetails, double alarmLevelH = 30, double alarmLevelHh= 40)
		{
            _alarmRelevantDetails = alarmRelevantDetails;
            _alarmLevelH = alarmLevelH;
            _alarmLevelHh = alarmLevelHh;
		}

		/// <summary>
		/// The order of checks sets priority. With limits 30/40, a reading of 45 yields HighHigh
		/// rather than High, and a device silent for over 60 reports Timeout even when its readings
		/// exceed a limit.
		/// </summary>
		public eAlarmState CheckForAlarm()
		{
			if (_alarmRelevantDetails.TimeSinceLastUpdateInt > 60)
			{
				return eAlarmState.Timeout;
			}

			// Check for alarms from the sensor. PPM
			if (_alarmRelevantDetails.PvPropaneCompensated > _alarmLevelHh || _alarmRelevantDetails.PvMethaneCompensated > _alarmLevelHh)
			{
				return eAlarmState.HighHigh_Alarm;
			}

			if (_alarmRelevantDetails.PvPropaneCompensated > _alarmLevelH || _alarmRelevantDetails.PvMethaneCompensated > _alarmLevelH)
			{
				return eAlarmState.High_Alarm;
			}

			// Only the exact text "1" counts; BatteryParser.GetBatteryText produces it for 0 to 68
			// days left.
			if (_alarmRelevantDetails.BatteryLeft == "1")
			{
				return eAlarmState.LowBattery;
			}

			if ((_alarmRelevantDetails.PvMethane != null && float.IsNaN(_alarmRelevantDetails.PvMethane.Value)) 
				|| (_alarmRelevantDetails.PvPropane != null && float.IsNaN(_alarmRelevantDetails.PvPropane.Value)))
			{
				return eAlarmState.NaN_Alarm;
			}

			// No alarm found
			return eAlarmState.None;
		}

        /// <summary>
        /// The arguments come HH first, the reverse of the constructor's order. Each limit is
        /// capped at 100, so 150 becomes 100.
        /// </summary>
        public void UpdateAlarmLevels(double alarmLevelHh, double alarmLevelH)
        {
            _alarmLevelH = alarmLevelH < 100 ? alarmLevelH : 100;
            _alarmLevelHh = alarmLevelHh < 100 ? alarmLevelHh : 100;
        }
	}
}
