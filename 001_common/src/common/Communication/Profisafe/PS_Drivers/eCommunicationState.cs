/*
 * Combinable flags with one bit per check, from GsapOK (0x01) up to PingOk (0x20). NotConnected
 * (0) has no bit set.
 */
using System;

namespace common.Communication.Profisafe.PS_Drivers
{
    [Flags]
    public enum eCommunicationState : byte
    {
        NotConnected = 0x00,
        GsapOK = 0x01,
        CSLeaseOK = 0x02,
        SubscribeLeaseOK = 0x04,
        PROFIsafeOK = 0x08,
        QueueHandlerOk = 0x10,
        PingOk = 0x20
    }
}
