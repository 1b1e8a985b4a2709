/*
 * Host-side contract for a PROFIsafe link. It exposes the latest PvGeneric from the device, a
 * flags-based eDriverState and the IPsChannel. It also offers cancellable async waits that take a
 * predicate over the state or the process value, plus an optional conditionMsg describing that
 * predicate.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using common.Communication.DataFormat.PV;
using common.Communication.Profisafe.Interfaces;

namespace common.Communication.Profisafe.PS_Drivers
{
    public interface IHostDriver : INotifyPropertyChanged, IProfIsafeDriver
    {

        PvGeneric PvFromDevice { get; }
        eDriverState State { get; }
        Task<eDriverState> WaitForStateAsync(System.Threading.CancellationToken token,
            Func<eDriverState, bool> condition, string conditionMsg = null);
        Task<PvGeneric> WaitForPvUpdateAsync(System.Threading.CancellationToken token,
            Func<PvGeneric, bool> condition, string conditionMsg = null);

        IPsChannel Channel { get; }

        void Stop();
    }
}
