using System;

namespace common.wpf.WpfUtils
{
    /// <summary>
    /// The serial ports of the machine, and an event when ports appear or vanish.
    /// </summary>
    public interface ISerialPortService
    {
        event EventHandler<PortsChangedArgs> PortsChanged;

        /// <summary>
        /// Names of the ports that are present right now.
        /// </summary>
        string[] ComPorts { get; }
    }

    public enum EventType
    {
        Insertion,
        Removal
    }
}
