/*
 * Exception for a failed tag name lookup; its message lists every available device, joined by
 * commas through each device's ToString.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;

namespace common.Communication.Gateway
{
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException(string tagName, IEnumerable<IDevice> devices)
            : base($"No device with tag name {tagName} found. Available devices: {string.Join(",", devices)}")
        {
        }
    }
}
