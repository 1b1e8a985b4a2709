/*
 * Process-wide watcher for serial port changes. The static constructor creates the single Instance
 * and starts two WMI watchers on Win32_DeviceChangeEvent, one for device arrival and one for
 * removal. On each event the current port names are compared with the last seen list, and
 * PortsChanged is raised only when they differ. CleanUp stops both watchers. ComPorts always reads
 * the live names from SerialPort.GetPortNames.
 */
using System;
using System.Linq;
using System.Management;
using common.Utilities;

namespace common.wpf.WpfUtils
{
    public class SerialPortService : ISerialPortService
    {
        public static SerialPortService Instance { get; }
        static SerialPortService()
        {
            // Instance is assigned before the watchers start, because their handlers lock on and
            // read Instance.
            Instance = new SerialPortService();
            MonitorDeviceChanges();
        }

        private static ManagementEventWatcher _arrival;
        private static ManagementEventWatcher _removal;

        public static void CleanUp()
        {
            _arrival.Stop();
            _removal.Stop();
        }

        public event EventHandler<PortsChangedArgs> PortsChanged;

        public string[] ComPorts => System.IO.Ports.SerialPort.GetPortNames();

        private static void MonitorDeviceChanges()
        {
            try
            {
                // In Win32_DeviceChangeEvent, EventType 2 is a device arrival and EventType 3 is a
                // device removal.
                var deviceArrivalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                var deviceRemovalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");

                _arrival = new ManagementEventWatcher(deviceArrivalQuery);
                _removal = new ManagementEventWatcher(deviceRemovalQuery);

                _arrival.EventArrived += (object o, EventArrivedEventArgs args) => RaisePortsChangedIfNecessary(EventType.Insertion);
                _removal.EventArrived += (sender, eventArgs) => RaisePortsChangedIfNecessary(EventType.Removal);

                _arrival.Start();
                _removal.Start();
            }
            catch (ManagementException err)
            {
                var logger = new Logger("SerialPortWatcher");
                logger.LogWarning("Error starting ManagementEventWatcher: {0}", err);
                return;
            }
        }

        static void RaisePortsChangedIfNecessary(EventType eventType)
        {
            // WMI delivers events on worker threads, so the lock keeps the comparison and the
            // update of _serialPorts atomic.
            lock(Instance)
            {
                var allComPorts = Instance.ComPorts;
                // The first event always raises, since _serialPorts starts null. SequenceEqual is
                // order-sensitive: going from [COM1] to [COM1, COM3] raises with the new list,
                // while a device event that leaves the names unchanged raises nothing.
                if (_serialPorts == null || !_serialPorts.SequenceEqual(allComPorts))
                {
                    _serialPorts = allComPorts;
                    // The event type reported is whichever watcher fired, not derived from
                    // comparing the lists.
                    Instance.PortsChanged.Raise(null, new PortsChangedArgs(eventType, _serialPorts));
                }
            }
        }

        /// <summary>
        /// This holds the last port list reported to subscribers and is shared by both watcher
        /// callbacks.
        /// </summary>
        private static string[] _serialPorts;
    }


    public class PortsChangedArgs : EventArgs
    {
        public PortsChangedArgs(EventType eventType, string[] serialPorts)
        {
            EventType = eventType;
            SerialPorts = serialPorts;
        }

        public string[] SerialPorts { get; }
        public EventType EventType { get; }
    }
}
