/*
 * Disposable contract shared by PROFIsafe drivers, exposing their Fpar and Logger.
 */
using System;
using common.Communication.Profisafe.DataFormat;
using common.Utilities;

namespace common.Communication.Profisafe.PS_Drivers
{
    public interface IProfIsafeDriver : IDisposable
    {
        FPar Fpar { get; }
        Logger Logger { get; }
    }
}
