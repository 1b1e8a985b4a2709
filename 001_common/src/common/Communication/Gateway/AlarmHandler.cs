namespace common.Communication.Gateway
{
	public class AlarmHandler
	{
        private readonly IAlarmRelevantetails _alarmRelevantetails;
        private double _alarmLevelH;
        private double _alarmLevelHh;

		public AlarmHandler(IAlarmRelevantetails alarmRelevantetails, double alarmLevelH = 30, double alarmLevelHh= 40)
		{
            _alarmRelevantetails = alarmRelevantetails;
            _alarmLevelH = alarmLevelH;
            _alarmLevelHh = alarmLevelHh;
		}

		public eAlarmState CheckForAlarm()
		{
			if (_alarmRelevantetails.TimeSinceLastUpdateInt > 60)
			{
				return eAlarmState.Timeout;
			}

			// Check for alarms from the sensor. PPM
			if (_alarmRelevantetails.PvPropaneCompensated > _alarmLevelHh || _alarmRelevantetails.PvMethaneCompensated > _alarmLevelHh)
			{
				return eAlarmState.HighHigh_Alarm;
			}

			if (_alarmRelevantetails.PvPropaneCompensated > _alarmLevelH || _alarmRelevantetails.PvMethaneCompensated > _alarmLevelH)
			{
				return eAlarmState.High_Alarm;
			}

			if (_alarmRelevantetails.BatteryLeft == "1")
			{
				return eAlarmState.LowBattery;
			}

			if ((_alarmRelevantetails.PvMethane != null && float.IsNaN(_alarmRelevantetails.PvMethane.Value)) 
				|| (_alarmRelevantetails.PvPropane != null && float.IsNaN(_alarmRelevantetails.PvPropane.Value)))
			{
				return eAlarmState.NaN_Alarm;
			}

			// No alarm found
			return eAlarmState.None;
		}

        public void UpdateAlarmLeves(double alarmLevelHh, double alarmLevelH)
        {
            _alarmLevelH = alarmLevelH < 100 ? alarmLevelH : 100;
            _alarmLevelHh = alarmLevelHh < 100 ? alarmLevelHh : 100;
        }
	}
}
