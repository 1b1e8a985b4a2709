namespace common.Communication.Gateway
{
    using DataFormat.PV;
    using System;

    /// <summary>
    /// Read-only values for alarm handling: time since the last update as an int, compensated
    /// readings, battery text and the PV objects.
    /// </summary>
    public interface IAlarmRelevantDetails
    {
        Int32 TimeSinceLastUpdateInt { get; }
        float PvPropaneCompensated { get; }
        float PvMethaneCompensated { get; }
        string BatteryLeft { get; }
        PvMethane PvMethane { get; }
        PvPropane PvPropane { get; }
    }
}
