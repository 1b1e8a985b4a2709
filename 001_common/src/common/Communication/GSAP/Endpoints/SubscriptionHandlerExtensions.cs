/*
 * Waits on a subscription handler's updates until a decoded packet holds a PV matching a target.
 * With max as NaN, a match means the value is within epsilon and the status is equal. Otherwise a
 * match means the value is in [pv.Value, max], whatever the status. Cancellation and timeouts
 * return false; other exceptions propagate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat;
using common.Communication.DataFormat.PV;
using common.Utilities;

namespace common.Communication.Gateway
{
    public static class SubscriptionHandlerExtensions
    {
        private static readonly Logger Logger = new Logger("SubscriptionHandlerExtensions");
        
        /// <summary>
        /// Will wait until a value is found matching the pv argument
        /// </summary>
        /// <param name="subscriptionHandler"></param>
        /// <param name="ct"></param>
        /// <param name="epsilon"></param>
        /// <param name="pv"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        /// <exception cref="OperationCanceledException"></exception>
        public static async Task<bool> WaitForSpecificValueAsync(this ISubscriptionHandler subscriptionHandler, Pv pv, CancellationToken ct, float epsilon = float.Epsilon, float max = float.NaN)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // Each pass waits for the next update and then looks at the handler's latest
                    // decoded packet.
                    await subscriptionHandler.WaitForUpdateAsync(ct).ConfigureAwait(false);

                    // ReSharper disable SuspiciousTypeConversion.Global
                    var val = (Pv)subscriptionHandler.DecodedPacket?.PickSpecificType(pv);
                    // ReSharper restore SuspiciousTypeConversion.Global

                    if (val == null)
                    {
                        Logger.LogDebug($"Received null when trying to pick {pv} from {subscriptionHandler.DecodedPacket}");
                        continue;
                    }

                    var msg = $"Status {val.Status} is compared to {pv.Status}, Value {val.Value} is compared to {pv.Value}";
                    msg += float.IsNaN(max) ? $"+-{epsilon}" : $"..{max}";

                    // A status mismatch is only logged here. It blocks a match only in epsilon
                    // mode.
                    if (!val.Status.Equals(pv.Status))
                    {
                        Logger.LogDebug($"Status Comparison is false. {msg}");
                    }

                    // NaN max selects epsilon mode. With pv.Value 5 and epsilon 0.1, a value of
                    // 5.05 with equal status matches. With max 6, a value of 5.5 matches in range
                    // mode whatever its status.
                    if (float.IsNaN(max))
                    {
                        if (val.Value.IsNearlyEqual(pv.Value, epsilon) && val.Status.Equals(pv.Status))
                        {
                            return true;
                        }

                    }
                    else if (val.Value >= pv.Value && val.Value <= max)
                    {
                        return true;
                    }

                    Logger.LogDebug($"Value comparison is false. {msg}");

                }

                // The loop ends only on cancellation, so this throws and the catch below turns it
                // into false.
                ct.ThrowIfCancellationRequested();
            }
            catch (Exception ex)
            {
                // This also catches these exceptions when they come from WaitForUpdateAsync.
                if (ex is OperationCanceledException || ex is TimeoutException)
                {
                    Logger.LogDebug($"Timeout when waiting for specific PV: {pv}+-{epsilon}");
                    return false;
                }
                throw;
            }
            return false;
        }
    }
}
