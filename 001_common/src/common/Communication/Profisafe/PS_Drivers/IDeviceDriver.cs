/*
 * Driver contract that adds a settable double timeout in seconds, plus disposal.
 */
namespace common.Communication.Profisafe.PS_Drivers
{
    using Message;
    using System;

    public interface IDeviceDriver : IProfIsafeDriver, IDisposable
    {
        double SimulatePvChangeTimeoutSeconds { get; set; }
    }
}
