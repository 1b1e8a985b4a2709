/*
 * Driver state flags. Errors combines the three error bits (0x10 | 0x20 | 0x40 = 0x70), so masking
 * State with Errors exposes any error bit.
 */
using System;

namespace common.Communication.Profisafe.PS_Drivers
{
    [Flags]
    public enum eDriverState : uint
    {
        Null = 0x00000000,
        NotStarted = 0x00000001,
        Running = 2u,
        Errors = HostCrc | DeviceCrc | DeviceTimeout,
        /// <summary>CRC error on the host.</summary>
        HostCrc = 0x00000010,
        DeviceCrc = 0x00000020,
        DeviceTimeout = 0x00000040,
        Stopped = 0x00008000,
    }
}
