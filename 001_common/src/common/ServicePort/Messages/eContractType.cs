/*
 * Combinable flags, so periodic publish plus client/server gives 0x03.
 */
using System;

namespace common.ServicePort.Messages
{
    [Flags]
    public enum eContractType : byte
    {
        NoContract = 0,
        PeriodicPublish = 0x01,
        ClientServer = 0x02,
    }
}
