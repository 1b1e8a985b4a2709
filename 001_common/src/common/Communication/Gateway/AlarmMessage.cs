/*
 * Immutable pairing of a device with the alarm state computed for it, fixed at construction.
 */
using common.Communication.GSAP.PacketFormats.Common;


namespace common.Communication.Gateway
{
	public class AlarmMessage
	{
		public IDevice Device { get; }

		public eAlarmState AlarmState { get; }

		public AlarmMessage(IDevice device, eAlarmState alarmState)
		{
			Device = device;
			AlarmState = alarmState;
		}
	}
}
