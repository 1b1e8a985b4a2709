/*
 * Extension methods on IGateway that find devices by tag, wait until a device has joined,
 * subscribe to a device's published data, write attributes and read ISA objects, including
 * diagnostics read in pages. Most reads go through IsaReadAsync, which sends a read request,
 * renews a client lease and resends when the lease is invalid, and retries while the gateway
 * reports the device is not accessible. Subscription methods share an ObservableUICollection of
 * handler views matched to devices by tag name. Time limits travel as CancellationTokens, with a
 * default created when none is given, and cancellation is turned into TimeoutException or domain
 * exceptions.
 */
using common.Communication.DataFormat;
using common.Diagnostics;
using common.Properties;
using common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Communication.GSAP;
using common.Communication.GSAP.PacketFormats.Yokogawa;

namespace common.Communication.Gateway
{
    public static partial class GatewayExtensions
    {
        /// <summary>
        /// Upper limit in seconds for the diag duration byte in WriteDiagToDevice; IsaReadAsync
        /// also adds it to its 60 s default timeout, giving 120 s.
        /// </summary>
        private const int MaxWciSimulationTime = 60;

        static readonly Logger Logger = new Logger("GatewayExtensions");

        /// <summary>
        /// The only UAPMO attributes IsaReadDiagnosticsItemAsync accepts; any other attribute, or
        /// any other object id, throws ArgumentException.
        /// </summary>
        static readonly List<eUapmoAttr> DiagAllowedAttributes = new List<eUapmoAttr> { eUapmoAttr.GS01DiagSnapshot, eUapmoAttr.GS01DiagHourly, eUapmoAttr.GS01DiagDaily, eUapmoAttr.GS01DiagMonthly };

        /// <summary>
        /// Single throws InvalidOperationException when no device has the tag and also when several
        /// do, so both cases lead to a refresh and retry. With tries = 3 the lookup runs with 3, 2
        /// and 1, each failure costing 4 s plus a device list refresh, and the call with 0 throws
        /// DeviceNotFoundException, so about 12 s pass before giving up. Null entries in Devices
        /// are skipped by the null-conditional.
        /// </summary>
        public static async Task<IDevice> GetDeviceAsync(this IGateway gw, string tagName, int tries = 3)
        {
            if (tries == 0)
            {
                throw new DeviceNotFoundException(tagName, gw.Devices);
            }

            try
            {
                return gw.Devices.Single(dev => tagName == dev?.DeviceTag);
            }
            catch (InvalidOperationException)
            {
                Logger.LogDebug($"Not able to get Device {tagName} from GW {gw.IpAddress}({gw.GwType}). Will wait for 4 seconds, and then update devicelist and retry at most {tries - 1} time{(tries > 2 ? "s" : "")}");
                await Task.Delay(4000).ConfigureAwait(false);
                await gw.GetDeviceListAsync().ConfigureAwait(false);
                return await gw.GetDeviceAsync(tagName, --tries).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only DeviceNotFoundException becomes false; any other failure from the lookup or from
        /// IsJoined propagates.
        /// </summary>
        public static async Task<bool> IsJoinedAsync(this IGateway gw, string tagName)
        {
            try
            {
                var device = await gw.GetDeviceAsync(tagName).ConfigureAwait(false);
                return gw.IsJoined(device);
            }
            catch (DeviceNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// The device-side wait runs first; the gateway-side deadline (joinTimeout, or 15 minutes)
        /// starts only after it, so the total can exceed joinTimeout.
        /// </summary>
        public static async Task WaitForJoinStatusOkAsync(this IGateway gateway, GS01Base gs01, TimeSpan? joinTimeout = null, bool subscribe = true)
        {
            await gs01.WaitForJoinStatusOkAsync(joinTimeout, subscribe).ConfigureAwait(false);

            var timeout = joinTimeout ?? TimeSpan.FromMinutes(15);
            var token = new CancellationTokenSource(timeout).Token;
            try
            {
                Logger.LogDebug("...OK. Will now check if Gateway reports the same");
                while (!token.IsCancellationRequested)
                {
                    await gateway.GetDeviceListAsync().ConfigureAwait(false);
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        // GetDeviceAsync does not take the token, so one pass here can spend its
                        // own retry delays past the deadline before the next check.
                        var device = await gateway.GetDeviceAsync(gs01.TagName).ConfigureAwait(false);
                        if (device.IsJoined)
                        {
                            Logger.LogDebug("Gateway reports device is joined - issuing read request...");
                            // A join flag is not taken as enough: the UAPMO version read must also
                            // answer, under the same deadline, before the method returns.
                            await gateway.IsaReadAsync(device, (ushort)eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.version, token: token).ConfigureAwait(false);
                            Logger.LogDebug("Device is joined and responded to the read request...");
                            return;
                        }
                        Logger.LogDebug("Device is known by gateway, but not joined yet...");
                    }
                    catch (DeviceNotFoundException ex)
                    {
                        Logger.LogDebug($"WaitForJoinStatusOkAsync - {ex.Message}");
                    }
                    // Task.Delay throws TaskCanceledException, an OperationCanceledException, once
                    // the deadline passes; the catch below turns it into TimeoutException.
                    await Task.Delay(TimeSpan.FromSeconds(2), token).ConfigureAwait(false);
                }
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException ex)
            {
                throw new TimeoutException($"Timed out waiting {timeout.TotalSeconds} seconds for device to join gateway. Error was {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Without ct, a 5-minute token bounds both the structure read and the subscription. A
        /// TimeoutException from the structure read is logged with the elapsed time and rethrown
        /// unchanged, while one from subscribing is wrapped in IsaException.
        /// </summary>
        public static async Task<ISubscriptionHandler> ReadStructureAndSubscribeAsync(this IGateway gateway, IDevice device, double alarmLevelH = 30, double alarmLevelHh = 40, ISubscriptionHandler subscriptionHandler = null, CancellationToken? ct = null)
        {
            var token = ct ?? new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;
            var startTime = DateTime.Now;
            PublishPacketStructure pubstructResult;
            try
            {
                pubstructResult = await gateway.ReadPublishStructAndNumberOfObjectsAsync(device, token).ConfigureAwait(false);
            }
            catch (TimeoutException ex)
            {
                Logger.LogInfo($"Got an exception in ReadStructureAndSubscribeAsync after {(DateTime.Now - startTime):g}. Ex: {ex}");
                throw;
            }

            Logger.LogDebug($"Subscribing to data from {device.DeviceTag} on {gateway.IpAddress}({gateway.GwType})");
            // A handler passed in is reused; otherwise a new one is built with no folder.
            ISubscriptionHandler subs = subscriptionHandler ?? new SubscriptionHandler(gateway, device, alarmLevelH, alarmLevelHh, null);
            try
            {
                await subs.SubscribeAsync(pubstructResult, null).ConfigureAwait(false);
                return subs;
            }
            catch (TimeoutException ex)
            {
                throw new IsaException($"Problem subscribing to data. Ex:{ex}");
            }
        }

        /// <summary>
        /// The new handler is returned but not added to the collection; SubscribeOne adds it. The
        /// cast through object compiles for any T but succeeds at run time only when
        /// SubscriptionHandler is a T. Two handlers with the same tag make Single throw.
        /// </summary>
        public static T GetOrCreateSubscriptionHandler<T>(this IGateway gateway, IDevice device, ObservableUICollection<T> subscriptionHandlers, GsFolder folder, double alarmLevelH, double alarmLevelHh) where T : ISubscriptionHandlerView
        {
            // Copying into a new list takes a snapshot, so the check enumerates a list rather than
            // the UI collection itself.
            if (new List<T>(subscriptionHandlers).All(view => view.TagName != device.DeviceTag))
            {
                return (T)(object)new SubscriptionHandler(gateway, device, alarmLevelH, alarmLevelHh, folder);
            }
            return subscriptionHandlers.Single(handler => handler.TagName == device.DeviceTag);
        }

        public static void RemoveSubscriptionHandler<T>(this IGateway gateway, IDevice device, ObservableUICollection<T> subscriptionHandlers) where T : ISubscriptionHandlerView
        {
            // First throws InvalidOperationException when no handler has the tag; with duplicates
            // only the first match is removed.
            var handlerToRemove = subscriptionHandlers.First(handler => handler.TagName == device.DeviceTag);
            subscriptionHandlers.Remove(handlerToRemove);
        }

        /// <summary>
        /// Subscribes every joined ZalleNo device and stops handlers whose device is no longer
        /// among them; stopped handlers stay in the collection. WhenAll rethrows a failure from any
        /// started subscription after all have finished.
        /// </summary>
        public static async Task SubscribeAllAsync(this IGateway gateway, ObservableUICollection<ISubscriptionHandlerView> subscriptionHandlers, GsFolder folder, double alarmLevelH, double alarmLevelHh)
        {
            // A null gateway or device list ends the method; an empty list still runs on and stops
            // every existing handler as lost.
            var allJoinedDevices = gateway?.Devices?.Where(d => d.IsZalleNoDevice && d.IsJoined);
            if (allJoinedDevices == null)
            {
                return;
            }

            var tasks = new List<Task>();
            var lostHandlers = new List<ISubscriptionHandlerView>();
            // Lost handlers are chosen before subscribing, so handlers created below for newly
            // joined devices are never among them.
            lostHandlers.AddRange(subscriptionHandlers.Where(s => allJoinedDevices.All(d => s.TagName != d.DeviceTag)));

            foreach (var device in allJoinedDevices)
            {
                Logger.LogDebug($"Subscribe SubscriptionHandlers Interate. {device.DeviceTag} - Count {subscriptionHandlers.Count}");
                gateway.SubscribeOne(subscriptionHandlers, folder, device, tasks, alarmLevelH, alarmLevelHh);
            }

            foreach (var handler in lostHandlers)
            {
                Logger.LogDebug($"Lost Contact With Device - {handler.TagName} cannot be found.");
                handler.Stop();
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true when the tag already has a subscribed handler or a subscribe task was
        /// started and queued in taskList; returns false when an exception is caught, when the task
        /// is already faulted on return, or when the handler reports a subscription without being
        /// in the collection.
        /// </summary>
        public static bool SubscribeOne<T>(this IGateway gateway, ObservableUICollection<T> subscriptionHandlers, GsFolder folder, IDevice dev, List<Task> taskList, double alarmLevelH, double alarmLevelHh) where T : ISubscriptionHandlerView
        {
            Task subscribeTask = null;
            try
            {
                var handler = gateway.GetOrCreateSubscriptionHandler(dev, subscriptionHandlers, folder, alarmLevelH, alarmLevelHh);
                if (subscriptionHandlers.Any(view => view.TagName == dev.DeviceTag && view.HasSubscription))
                {
                    return true;
                }
                if (!subscriptionHandlers.Contains(handler))
                {
                    subscriptionHandlers.SafeUIAdd(handler);
                }
                if (!handler.HasSubscription)
                {
                    // Each subscription here gets its own 1-minute limit instead of the 5-minute
                    // default in ReadStructureAndSubscribeAsync.
                    var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                    subscribeTask = gateway.ReadStructureAndSubscribeAsync(dev, alarmLevelH, alarmLevelHh, (ISubscriptionHandler)handler, cancellationTokenSource.Token);
                    // An async method reports early failures through its task, so a task faulted
                    // on return is not queued and the method falls through to false.
                    if (subscribeTask.Status != TaskStatus.Faulted)
                    {
                        taskList.Add(subscribeTask);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug($"Problem subscribing to data. Ex: {ex}");
                // If the exception came before any task was made, subscribeTask is null and
                // List.Remove just returns false.
                taskList.Remove(subscribeTask);
            }
            return false;
        }

        /// <summary>
        /// Reads the concentrator's attribute index and size table and builds the publish structure
        /// from it. With retries = 2 an OperationCanceledException allows up to three attempts, all
        /// on the same ct, before CouldNotReadPublishPacketStructureException. A TimeoutException
        /// from IsaReadAsync is not an OperationCanceledException and passes straight through.
        /// </summary>
        public static async Task<PublishPacketStructure> ReadPublishStructureAsync([NotNull] this IGateway gateway, [NotNull] IDevice device, CancellationToken ct, int retries = 2)
        {
            if (gateway == null) throw new ArgumentNullException(nameof(gateway));
            if (device == null) throw new ArgumentNullException(nameof(device));

            try
            {
                var response = await gateway.IsaReadAsync(device, (ushort)eIsaZalleNoObjectIds.Concentrator, (ushort)eConcentratorAttr.ObjectAttributeIndexAndSize, token: ct).ConfigureAwait(false);
                return PublishPacketStructure.Create(ObjectAttributeIndexAndSize.Decode(response.Data));
            }
            catch (OperationCanceledException) when (retries > 0)
            {
                Logger.LogWarning($"Timeout when waiting on PublishPacketStructure from {device.DeviceTag} on Gateway {gateway.IpAddress}, retrying {retries} more times");
                return await gateway.ReadPublishStructureAsync(device, ct, retries - 1);
            }
            catch (OperationCanceledException)
            {
                throw new CouldNotReadPublishPacketStructureException($"Timeout when waiting on PublishPacketStructure from {device.DeviceTag} on Gateway {gateway.IpAddress}");
            }
        }

        /// <summary>
        /// The payload is the diag status bytes followed by one duration byte; for 30 s, 0x1E is
        /// appended. The byte type caps the input at 255, and anything above 60 is rejected before
        /// sending.
        /// </summary>
        public static async Task<IGClientServerResponse> WriteDiagToDevice(this IGateway gateway, IDevice device, WciDiagStatus diag, byte diagDurationInSeconds, CancellationToken? ct = null)
        {
            if (diagDurationInSeconds > MaxWciSimulationTime)
            {
                throw new ArgumentException("Duration can max be 60 seconds");
            }
            var reqData = diag.AsBytes();
            reqData.Add(diagDurationInSeconds);
            return await gateway.WriteAttributeToDeviceAsync(device, (ushort)eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.SimulationDiagStatus, reqData, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the data in a client/server write request and waits for the typed response,
        /// passing ct through unchanged.
        /// </summary>
        public static async Task<IGClientServerResponse> WriteAttributeToDeviceAsync(this IGateway gateway, IDevice device, ushort objId, ushort attrId, List<byte> reqData, CancellationToken? ct = null)
        {
            return await gateway.WriteAndWaitForResponseAsync<IGClientServerResponse>(device, new GClientServerWriteRequest(objId, attrId, reqData), ct).ConfigureAwait(false);
        }

        #region Read
        /// <summary>
        /// The caller's token, or a 1-minute default, is linked with a fixed 2-minute limit, so a
        /// read never runs past 2 minutes. Each pass of the loop returns or throws, so it runs at
        /// most once; it throws IsaException only when the linked token is already cancelled.
        /// </summary>
        public static async Task<IGsResponseDataExecuteOrRead> IsaReadDiagnosticsItemAsync(this IGateway gw, IDevice device, eIsaZalleNoObjectIds objectId, eUapmoAttr attribute, ushort entryOffset = 0, ushort bufferOffset = 0, CancellationToken? token = null, bool ignoreBypassedEx = true)
        {
            if (objectId != eIsaZalleNoObjectIds.UAPMO || !DiagAllowedAttributes.Exists(attr => attr == attribute))
            {
                var attributesAsString = DiagAllowedAttributes.Aggregate("", (current, attr) => current + attr + ",");
                throw new ArgumentException($"This method only accept the following attributes within UAPMO objectId: {attributesAsString}");
            }
            var defaultToken = (token ?? new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token);
            using var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(defaultToken, timeoutTokenSource.Token);
            var linkedToken = linkedTokenSource.Token;

            while (!linkedToken.IsCancellationRequested)
            {
                switch (gw.GwType)
                {
                    case eGsap.eGatewayType.NIVIS:
                        return await gw.IsaReadAsync(device, (ushort)objectId, (ushort)attribute, entryOffset, bufferOffset, linkedToken, ignoreBypassedEx).ConfigureAwait(false);
                    case eGsap.eGatewayType.YOKOGAWA:
                        {
                            // Yokogawa takes both offsets in index1: entryOffset in the low 6
                            // bits, bufferOffset in the upper 10. For entryOffset 5 and
                            // bufferOffset 74: 74 << 6 = 4736 (0x1280), OR 5 gives 4741 (0x1285).
                            // An entryOffset above 63 is truncated (70 becomes 6), and
                            // bufferOffset keeps only its value modulo 1024.
                            var offsetSendByte = (ushort)
                                                 (
                                                     ((entryOffset) & (0x3F)) |
                                                     ((bufferOffset << 6) & (0xFFC0))
                                                 );
                            return await gw.IsaReadAsync(device, (ushort)objectId, (ushort)attribute, offsetSendByte, 0, linkedToken, ignoreBypassedEx).ConfigureAwait(false);
                        }
                    default:
                        throw new ArgumentOutOfRangeException($"GatewayType: {gw.GwType} is not supported.");
                }
            }
            throw new IsaException($"Unsuccessful reading Diag. Timeout. entryOffset:{entryOffset}, attribute:{attribute}, bufferOffset{bufferOffset}");
        }

        /// <summary>
        /// The first read at buffer offset 0 holds the header, decoded only for its total
        /// ByteCount. Later reads keep the entry offset and move the buffer offset by 74 until the
        /// collected bytes reach that count. Example: ByteCount 200 with 74-byte replies reads at
        /// 0, 74 and 148, stopping at 222 bytes.
        /// </summary>
        public static async Task<DiagnosticInfo> IsaReadDiagnosticsItemFullAsync(this IGateway gw, IDevice device, eUapmoAttr attribute, ushort entryOffset = 0, CancellationToken? token = null, bool ignoreBypassedEx = true)
        {
            ushort bufferoffset = 0;
            var bytes = new List<byte>();
            ushort bytesCnt;

            try
            {
                // Get response from first fetch. It contains the count of bytes in total.
                var response = await gw.IsaReadDiagnosticsItemAsync(device, eIsaZalleNoObjectIds.UAPMO, attribute, entryOffset, 0, token, ignoreBypassedEx).ConfigureAwait(false);
                bytes.AddRange(response.Data);
                var diagInfo = new DiagnosticInfo(bytes, decode: false);
                bytesCnt = diagInfo.ByteCount;
            }
            catch (ArgumentException ex)
            {
                LogExceptionDiag(attribute, entryOffset, 0, ex);
                throw;
            }

            // Read the complete diag info in bulks.
            while (bytes.Count < bytesCnt)
            {
                try
                {
                    // Augment the bufferoffset
                    bufferoffset = (ushort)(bufferoffset + 74);

                    // Get response from second fetch an so on. The entryoffset is not changed. Just the bufferoffset is moved.
                    var response = await gw.IsaReadDiagnosticsItemAsync(device, eIsaZalleNoObjectIds.UAPMO, attribute, entryOffset, bufferoffset, token, ignoreBypassedEx).ConfigureAwait(false);
                    bytes.AddRange(response.Data);
                }
                catch (ArgumentException ex)
                {
                    LogExceptionDiag(attribute, entryOffset, 0, ex);
                    throw;
                }
            }

            try
            {
                // Fewer than 11 bytes is logged with a hex dump but still handed to the full
                // decode, which may throw ArgumentException.
                if (bytes.Count < 11)
                {
                    Logger.LogWarning($"The number of bytes is: {bytes.Count}. {bytes.AsHexString()}");
                }
                return new DiagnosticInfo(bytes);
            }
            catch (ArgumentException ex)
            {
                LogExceptionDiag(attribute, entryOffset, 0, ex);
                throw;
            }
        }

        private static void LogExceptionDiag(eUapmoAttr attribute, ushort entryOffset, ushort bufferoffset, ArgumentException ex)
        {
            Logger.LogDebug($"Problem Reading {attribute} with entryoffsett: {entryOffset} and bufferoffset: {bufferoffset}. Exception: {ex}");
        }

        /// <summary>
        /// A single read of the diagnostics count attribute with no offsets, decoded by
        /// DiagnosticCount.
        /// </summary>
        public static async Task<DiagnosticCount> IsaReadDiagnosticsCountAsync(this IGateway gw, IDevice device, CancellationToken? token = null, bool ignoreBypassedEx = true)
        {
            var response = await gw.IsaReadAsync(device, (ushort)eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.GS01DiagCount, 0, 0, token, ignoreBypassedEx).ConfigureAwait(false);
            return new DiagnosticCount(response.Data);
        }            

        /// <summary>
        /// Index values of 0 are left unset on the request, so 0 cannot be sent as an explicit
        /// index. Without a token the limit is 60 + 60 = 120 s.
        /// </summary>
        public static async Task<IGsResponseDataExecuteOrRead> IsaReadAsync([NotNull] this IGateway gw, [NotNull] IDevice device, ushort objectId, ushort attribute, ushort index1 = 0, ushort index2 = 0, CancellationToken? token = null, bool ignoreBypassedEx = true)
        {
            if (gw == null) throw new ArgumentNullException(nameof(gw));
            if (device == null) throw new ArgumentNullException(nameof(device));

            try
            {
                var tokenToUse = token ?? new CancellationTokenSource(TimeSpan.FromSeconds(60 + MaxWciSimulationTime)).Token;

                while (!tokenToUse.IsCancellationRequested)
                {
                    // A new request is built on each pass, with the same object, attribute and
                    // indices.
                    IGClientServerReadRequest request = new GClientServerReadRequest(objectId, attribute);
                    if (index1 != 0) { request.Index1 = index1; }
                    if (index2 != 0) { request.Index2 = index2; }

                    // this code is catching several lease timeouts. It should not be an error to timeout on a lease
                    var response = await gw.WriteAndWaitForResponseAsync<IGClientServerReadOrExecuteResponse>(device, request, tokenToUse).ConfigureAwait(false);

                    // After a lease renewal the request is resent once; the status check below
                    // then uses that second response, even if it also reports an invalid lease.
                    if (response.LeaseIsNotValid)
                    {
                        // obtain and then retry the request
                        await gw.RenewLeaseAsync(device, eGsap.EnumGLeaseRequest.LeaseType.Client, tokenToUse).ConfigureAwait(false);
                        response = await gw.WriteAndWaitForResponseAsync<IGClientServerReadOrExecuteResponse>(device, request, tokenToUse).ConfigureAwait(false);
                    }
                    if (response.Status == (byte)eGsap.eResponseStatusCode.SUCCESS)
                    {
                        return response.ReadResponse;
                    }
                    // With ignoreBypassedEx the read is retried every 15 s until the token is
                    // cancelled; without it, this status fails like any other non-success status.
                    if (response.DeviceNotAccessibleCacheBypassed && ignoreBypassedEx)
                    {
                        Logger.LogDebug($"GatewayExtensions.IsaReadAsync() - DeviceNotAccEssibleCacheBypassed. Will retry after 15 seconds if no timeout");
                        tokenToUse.ThrowIfCancellationRequested();
                        await Task.Delay(15000, tokenToUse).ConfigureAwait(false);
                    }
                    else
                    {
                        throw new IsaException($"Read response failed when reading ObjId {objectId}, Attr {attribute}, Idx1 {index1}, Idx2 {index2}. Response was {response}");
                    }
                }
                // The loop ends only on cancellation, so this throws OperationCanceledException,
                // which is not a TaskCanceledException and so leaves the method unconverted.
                tokenToUse.ThrowIfCancellationRequested();
                throw new IsaException($"Read response failed when reading ObjId {objectId}, Attr {attribute}, Idx1 {index1}, Idx2 {index2}. No response");
            }
            catch (TaskCanceledException ex)
            {
                throw new TimeoutException($"Timed out waiting for IsaRead({device.DeviceTag},{objectId},{attribute},{index1}, {index2})", ex);
            }
        }

        /// <summary>
        /// Overload that takes the object id as an enum, converts it to ushort, and forwards every
        /// other argument unchanged.
        /// </summary>
        public static Task<IGsResponseDataExecuteOrRead> IsaReadAsync(this IGateway gw, IDevice device, eIsaZalleNoObjectIds oid, ushort attribute, ushort index1 = 0, ushort index2 = 0, CancellationToken? token = null, bool ignoreBypassedEx = true) => gw.IsaReadAsync(device, (ushort)oid, attribute, index1, index2, token, ignoreBypassedEx);
        #endregion
    }
}
