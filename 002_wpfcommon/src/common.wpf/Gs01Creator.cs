/*
 * Keeps one GS01 device per com port name, so repeated requests for the same port share one
 * instance and its service port.
 */
using System.Collections.Generic;

namespace common.wpf
{
    [common.Properties.UsedImplicitly]
    public class Gs01Creator : IGs01Creator
    {
        public GS01Base GetOrCreate(string comPort = null)
        {
            // A null port and an empty string share the cache key "". For example, GetOrCreate()
            // followed by GetOrCreate("") returns the same device.
            if (_devices.ContainsKey(comPort ?? ""))
                return _devices[comPort ?? ""];

            // The device name is the port when one is given and "GS01" only for null. An empty
            // string stays "" because ?? replaces only null.
            var newDevice = new GS01(comPort ?? "GS01");
            // This runs after the constructor, so an explicit port overrides the constructor's
            // fallback port; null or empty keeps whatever the constructor chose.
            if (!string.IsNullOrEmpty(comPort))
                newDevice.ServicePort.ComPort = comPort;
            _devices[comPort ?? ""] = newDevice;

            return newDevice;
        }


        private readonly Dictionary<string, GS01Base> _devices = new Dictionary<string, GS01Base>();
    }
}
