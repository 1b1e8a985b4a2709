/*
 * Bindable view of one subscribed device; INotifyPropertyChanged lets a UI refresh when the text,
 * PV objects, status flags or AlarmState change. Most values come as strings ready to display.
 * Apart from PressureTransmitter, every property is get-only. Stop and UpdateAlarmLevels are the
 * only members that act rather than report.
 */
namespace common.Communication.Gateway
{
    using DataFormat.PV;
    using System.ComponentModel;


    public interface ISubscriptionHandlerView : INotifyPropertyChanged
    {
        string JoinStatus { get; }
        string SerialNumber { get; }
        string MAC { get; }
        string TimeSinceLastUpdate { get;  }

        #region METHANE
        PvMethane PvMethane { get; }
        string PvStatusMethaneString { get; }
        string PvMethaneString { get; }
        #endregion

        #region PROPANE
        PvPropane PvPropane { get; }
        string PvStatusPropaneString { get; }
        string PvPropaneString { get; }
        #endregion
        /// <summary>
        /// Stops the subscriptions on the device.
        /// </summary>
        void Stop();

        Pv PvGasPpm { get; }
        string DiagStatusAsText { get; }

        bool F { get; }
        bool C { get; }
        bool O { get; }
        bool M { get; }
        bool NotConnected { get; }
        bool WarmUp { get; }
        bool EL { get; }
        bool SEN { get; }
        bool CAL { get; }
        bool OoS { get; }
        bool LIM { get; }
        bool ENV { get; }
        bool FP { get; }
        bool PowC { get; }
        bool PowL { get; }
        bool SIM { get; }
        bool OTH { get; }
        bool OBF { get; }
        bool DIRTY { get; }

        eAlarmState AlarmState { get; }

        IPressureTransmitter PressureTransmitter { get; set; }

        bool HasSubscription { get; }

        string TagName { get; }

        string BatteryLeft { get; }

        /// <summary>
        /// Takes two double thresholds in this argument order: the HighHigh level first, then the
        /// High level.
        /// </summary>
        void UpdateAlarmLevels(double alarmLevelHh, double alarmLevelH);

    }

    /// <summary>
    /// None is 0, which is also the value of an unset field; the rest follow in declared order, so
    /// Timeout is 4 and LowBattery is 5.
    /// </summary>
    public enum eAlarmState
    {
        None,
        High_Alarm,
        HighHigh_Alarm,
        NaN_Alarm,
        Timeout,
        LowBattery
    }



  
}
