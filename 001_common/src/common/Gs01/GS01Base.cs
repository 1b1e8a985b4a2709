/*
 * Drives a GS01 unit through an IServicePort. It caches the unit's latest reported state:
 * firmware, hardware, join and contract status, sensor and optical output, and the active
 * bootloader. It also offers async operations for reboot and join waits, attribute reads,
 * diagnostics, the event log, calibration and firmware flashing. Incoming messages arrive through
 * the port's MessageReceived event and are routed by runtime type to OnServicePortMessage
 * overloads, which update the cached properties and raise PropertyChanged. The wait methods then
 * inspect those cached values inside their response conditions. A detected reboot clears the
 * cached status and the subscription flag, so the next measurement wait subscribes again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using common.Bootloader;
using common.Communication;
using common.Communication.GSAP;
using common.Communication.Profisafe.DataFormat;
using common.Diagnostics;
using common.Properties;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.Messages;
using common.ServicePort.sensor;
using common.Utilities;


namespace common
{
    /// <summary>
    /// The Driver Class for GS01 Unit Under Test
    /// </summary>
    public abstract class GS01Base : IDisposable, INotifyPropertyChanged, IHasFpar
    {
        public readonly Logger Log = new Logger("GS01");
        /// <summary>
        /// Backing field for FirmwareInfo; assignments should go through the property so the
        /// bootloader is rebuilt and listeners are notified.
        /// </summary>
        private FirmwareInfo _firmwareInfo;
        private IServicePort _servicePort;
        private IBootloader _bootLoader;
        /// <summary>
        /// Set by SubscribeToSensorAttributesAsync after both the unsubscribe and subscribe
        /// messages succeed, and cleared by RebootDetected; WaitForNextMeasureAsync subscribes
        /// again whenever it is false.
        /// </summary>
        private bool _isSubscribedToSensorAttributes;
        private sensor_output_t _lastSensorOutput;
        /// <summary>
        /// Cleared directly by RebootDetected, bypassing the LastOpticalOutput setter, so a reboot
        /// raises neither PropertyChanged nor OpticalOutputChanged for it.
        /// </summary>
        private optical_output_t _lastOpticalOutput;

        /// <summary>
        /// Written both by the join-status message handler and by the condition inside
        /// WaitForJoinStatusOkAsync; null after construction or a detected reboot, which makes
        /// IsJoined false.
        /// </summary>
        public ServicePortCommJoinStatus LastReceivedJoinStatus { get; private set; }
        public ServicePortCommContractStatus LastReceivedContractStatus { get; private set; }


        /// <summary>
        /// Passes true for skipReset so the calibration write does not trigger its own reboot;
        /// SetDefaultConfigAndResetAsync then runs whether or not calibration was touched.
        /// </summary>
        public virtual async Task EnsureDefaultsAsync(bool shouldResetCalibration = true)
        {
            if (shouldResetCalibration)
                await EnsureDefaultCalibrationDataAsync(true).ConfigureAwait(false);
            await this.SetDefaultConfigAndResetAsync().ConfigureAwait(false);
        }

        protected GS01Base(string name, IServicePort servicePort = null)
        {
            this.Name = name;
            RegisteredObjectIds = new ObservableUICollection<eModuleId>();
            // Falls back to an IoC lookup keyed by the unit name; assigning through the
            // ServicePort setter wires the message, text and connection handlers, and a null
            // result throws ArgumentNullException there.
            ServicePort = servicePort ?? IoC.Get<IServicePort>(name);
        }

        public virtual void Disconnect()
        {
            _servicePort.Disconnect();
        }

        /// <summary>
        /// PropertyChanged subscribers are dropped first, so teardown of the bootloader and port
        /// sends no further notifications to outside listeners.
        /// </summary>
        public virtual void Dispose()
        {
            Log.LogDebug($"Disposing GS01 {this}");
            PropertyChanged = null;
            BootLoader?.Dispose();
            ServicePort.Dispose();
        }

        public string Name { get; }

        /// <summary>
        /// Change notifications for this value come from OnConnectionStatusChanged, which forwards
        /// the port's ConnectionStatusChanged event.
        /// </summary>
        public virtual bool IsConnected => _servicePort.IsConnected;

        public FirmwareInfo FirmwareInfo
        {
            get { return _firmwareInfo; }
            set
            {
                // The equality guard keeps repeated version reports from rebuilding the bootloader
                // and re-raising PropertyChanged on every message.
                if (Equals(value, _firmwareInfo))
                    return;
                Log.LogDebug($"Updating firmwareinfo: '{_firmwareInfo?.Version ?? "Unknown"}'=>'{value?.Version}");
                _firmwareInfo = value;
                // Any real change replaces the bootloader, because the bootloader type is chosen
                // from the new FirmwareInfo.
                UpdateBootLoader();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created lazily by UpdateHwInfo on the first MAC or hardware-id message and filled in
        /// incrementally after that.
        /// </summary>
        public HardwareInfo HardwareInfo { get; private set; }

        /// <summary>
        ///     Gets or sets information about sensor/node provision.
        /// </summary>
        public ServicePortCommProvisionMsg.communication_provision_t ProvisionInfo { get; private set; }

        /// <summary>
        /// Disposes the current bootloader and asks the factory for one matching
        /// FirmwareInfo?.BootLoader, so a null FirmwareInfo still reaches the factory with a null
        /// argument. Assigning through the BootLoader setter hooks its PropertyChanged event and
        /// hands it the port.
        /// </summary>
        private void UpdateBootLoader()
        {
            BootLoader?.Dispose();
            BootLoader = BootloaderFactory.GetBootloader(FirmwareInfo?.BootLoader);
            BootLoader.SetServicePort(ServicePort);
        }

        public void UpdateHwInfo(ServicePortMessage msg)
        {
            // The lock only protects the lazy creation, so concurrent callers share one
            // HardwareInfo instance; Update itself runs outside the lock.
            lock (this)
            {
                if (HardwareInfo == null)
                    HardwareInfo = new HardwareInfo();
            }
            HardwareInfo.Update(msg);
            // Notifies for the whole HardwareInfo object, because its individual fields change
            // without notifications of their own.
            OnPropertyChanged(nameof(HardwareInfo));
        }

        public ObservableUICollection<eModuleId> RegisteredObjectIds { get; }

        /// <inheritdoc cref="ServicePortExtensions.WaitForRebootAsync"/>
        public async Task WaitForRebootAsync(Func<Task> taskThatTriggersReboot,
                                       TimeSpan? timeout = null, bool failOnPanic = true,
                                       bool failOnSensorError = true)
        {
            // Text can arrive split across several TextReceived events, so chunks are accumulated
            // here until the old-firmware banner matches.
            var data = new StringBuilder();

            void CheckForOldFirmware(object sender, SerialTextReceivedEventArgs args)
            {
                data.Append(args.NewData);
                var m = Regex.Match(data.ToString(), @"GS01 Wireless Gas Detector (\d+\.\d+\.\d+\.\d+.*)");
                if (m.Success)
                {
                    Log.LogDebug("ServicePortBootMessage message not detected, but detected old firmware {0}...", m);
                    // A unit that prints the old banner instead of a boot message is switched to
                    // text-only mode. The banner's full match is stored as the version, which also
                    // replaces the bootloader through the FirmwareInfo setter.
                    ServicePort.SerialMode = eSerialMode.TextOnly;
                    FirmwareInfo = new FirmwareInfo { Version = m.Value };
                    data.Clear();
                }
            }

            ServicePort.TextReceived += CheckForOldFirmware;
            try
            {
                await ServicePort.WaitForRebootAsync(taskThatTriggersReboot, timeout, failOnPanic, failOnSensorError).ConfigureAwait(false);
            }
            finally
            {
                // Detaching in finally keeps the temporary banner watcher from outliving this
                // wait, whether the reboot succeeds, times out or throws.
                ServicePort.TextReceived -= CheckForOldFirmware;
            }
        }

        /// <summary>
        /// An explicit cancellation token wins over timeOut. A timeout is turned into a token, and
        /// with neither the wait gets CancellationToken.None and sets no limit of its own.
        /// </summary>
        public async Task WaitForResetEventAsync(Func<Task> taskThatTriggersReset, TimeSpan? timeOut = null,
                                                 CancellationToken? cancellationToken = null) =>
            await ServicePort.WaitForResetEventAsync(
                taskThatTriggersReset,
                cancellationToken ?? (timeOut?.AsCancellationToken() ??
                                      CancellationToken.None)).ConfigureAwait(false);

        /// <summary>
        /// When module is registered on network and completed sensor start-up, it will send join status
        /// Make sure module  is Joined.
        /// </summary>
        /// <returns></returns>
        public virtual async Task WaitForJoinStatusOkAsync(TimeSpan? joinTimeout = null, bool subscribe = true)
        {
            // A cached join status is trusted without contacting the unit; it is cleared by
            // RebootDetected, so after a reboot this always queries.
            if (IsJoined)
            {
                Log.LogDebug("WaitForJoinStatusOkAsync:Last received join status indicates that we are joined. Will trust this...");
                return;
            }
            if (subscribe)
            {
                // Subscribing makes the unit publish join status changes, which the waiter below
                // can then observe.
                var subscribeMessage = new ServicePortSubscribeMessage(ServicePortAttribute.CommJoinStatus);
                await ServicePort.WriteAndWaitForAckAsync(subscribeMessage).ConfigureAwait(false);
            }
            // Joining can take long after sensor start-up, hence the 15-minute default when no
            // joinTimeout is given.
            var timeout = joinTimeout ?? TimeSpan.FromMinutes(15);
            // The waiter is created before the request below is written and records every join
            // status it sees in LastReceivedJoinStatus, accepting only one with IsJoined true. The
            // timeout log can therefore report the last non-joined state.
            var waitForJoinStatusTask = ServicePort.WriteAndWaitForResponseAsync(msg: default(ServicePortCommJoinStatus), maxRetries: 1, condition: response =>
            {
                LastReceivedJoinStatus = response;
                return response.IsJoined;
            }
                , conditionMsg: " with IsJoined==true"
                , timeout: timeout
            );
            // Sends the join-status request while the waiter above is already running;
            // Task.WhenAll fails if either the ack or the joined response fails.
            var ackTask = ServicePort.WriteAndWaitForAckAsync(new ServicePortCommJoinStatus());
            try
            {
                await Task.WhenAll(waitForJoinStatusTask, ackTask).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogWarning($"Timed out waiting {timeout} for join OK. - Last join status is {LastReceivedJoinStatus}. Error was {ex}");
                // Rethrown unchanged after logging, so callers still see the original timeout or
                // port exception.
                throw;
            }
        }

        /// <summary>
        /// A boot-loader message that carries a bootloader object replaces the current one. Any
        /// other message from the bootloader module switches to Rev3Bootloader, unless that type is
        /// already active, so repeated messages do not rebuild it.
        /// </summary>
        [Obsolete]
        public void HandleBootloaderMsg(ServicePortMessage msg)
        {
            var BootLoaderMsg = msg as ServicePortBootLoaderMessage;
            var bl = BootLoaderMsg?.BootLoader;
            if (bl != null)
                BootLoader = bl;
            else if (msg.ObjectId == eModuleId.MODULE_ID_BOOTLOADER &&
                     !(BootLoader is Rev3Bootloader))
                BootLoader = new Rev3Bootloader(ServicePort, msg);
        }

        public async Task UnsubscribeAllAsync()
        {
            // Asks the unit to drop every attribute subscription and waits only for its ack.
            await ServicePort.WriteAndWaitForAckAsync(new UnsubscribeAllMessage());
        }

        /// <summary>
        ///     On service port message received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GS01EventArgs" /> instance containing the event data.</param>
        protected void OnServicePortMessageReceived(object sender, GS01EventArgs e)
        {
            // The dynamic cast makes overload resolution happen at run time on the message's
            // actual type, picking the most specific OnServicePortMessage below; types without
            // their own overload land in the ServicePortMessage overload.
            OnServicePortMessage((dynamic)e.Message); //This will just reroute to one of the 'On(ServicePortMessage xxx)'
        }

        private void OnServicePortMessage(ServicePortListModulesMessage objectIdResponse)
        {
            // Replaces the whole collection with the module list from the unit, so modules no
            // longer reported disappear.
            RegisteredObjectIds.Replace(objectIdResponse.Modules);
        }

        private void OnServicePortMessage(ServicePortMessage msg)
        {
            // Attribute checks come before the module check, so a bootloader-module message
            // carrying one of these attributes is handled by the attribute branch rather than
            // HandleBootloaderMsg. Unmatched messages are ignored.
            if (msg.Attribute.IsMac() || msg.Attribute == ServicePortAttribute.HwId) //MAC_ADDR & HD_ID
                UpdateHwInfo(msg);
            else if (msg.Attribute == ServicePortAttribute.SensorOutput) //SENSOR_OUTPUT
                this.LastSensorOutput = new sensor_output_t(msg.Data);
            else if (msg.Attribute == ServicePortAttribute.OpticalOut)
            {
                // The optical parser takes the start index by reference and parses from the
                // beginning of the payload; the advanced index is not used afterwards.
                var startIndex = 0;
                LastOpticalOutput = new optical_output_t(msg.Data.ToArray(), ref startIndex);
            }
            else if (msg.ObjectId == eModuleId.MODULE_ID_BOOTLOADER)
                HandleBootloaderMsg(msg);
        }

        private void OnServicePortMessage(ServicePortVersionMessage fwInfoMsg)
        {
            // Goes through the FirmwareInfo setter, so a new version also replaces the bootloader.
            FirmwareInfo = fwInfoMsg.FirmwareInfo;
        }
        private void OnServicePortMessage(ServicePortSensorOutputMessage sensorOutputMsg)
        {
            this.LastSensorOutput = sensorOutputMsg.SensorOutput;
        }

        private void OnServicePortMessage(ServicePortBootCompleteMessage bootCompleteMsg)
        {
            // A null message cannot reach here through the dynamic dispatch with a real message,
            // but a direct call with null is rejected rather than treated as a reboot.
            if (bootCompleteMsg == null)
                throw new ArgumentNullException(nameof(bootCompleteMsg));

            // A completed boot invalidates cached join, contract and output state, since the unit
            // starts over after a reboot.
            RebootDetected();
        }

        private void OnServicePortMessage(ServicePortCommProvisionMsg provisionMsg)
        {
            // Messages without provision data are ignored, so the last known ProvisionInfo is
            // kept.
            if (provisionMsg?.ProvisionInfo == null)
                return;
            ProvisionInfo = provisionMsg.ProvisionInfo;
            OnPropertyChanged(nameof(ProvisionInfo));
        }

        private void OnServicePortMessage(ServicePortCommContractStatus msg)
        {
            // The previous status is captured before overwriting so only real transitions are
            // logged at Info level; PropertyChanged still fires for every received message.
            var lastStatus = LastReceivedContractStatus?.ContractStatus;
            this.LastReceivedContractStatus = msg;
            OnPropertyChanged(nameof(LastReceivedContractStatus));
            if (msg.ContractStatus != lastStatus)
                Log.LogInfo($"Communication contract status {lastStatus}=>{msg.ContractStatus}");
        }

        private void OnServicePortMessage(ServicePortCommJoinStatus msg)
        {
            // Same pattern as the contract handler: every join message notifies, but only a change
            // of JoinStatusNivis is logged.
            var lastStatus  = LastReceivedJoinStatus?.JoinStatusNivis;
            LastReceivedJoinStatus= msg;
            OnPropertyChanged(nameof(LastReceivedJoinStatus));
            if (msg.JoinStatusNivis != lastStatus)
                Log.LogInfo($"Communication join status {lastStatus}=>{msg.JoinStatusNivis}");
        }

        /// <summary>
        /// Both flags read false until a status message arrives and again after a reboot clears the
        /// cached statuses.
        /// </summary>
        public bool IsJoined => LastReceivedJoinStatus?.IsJoined ?? false;
        public bool HasContracts => LastReceivedContractStatus?.AllContractsOk ?? false;

        public string TagName { get; set; }

        /// <summary>
        /// Gets or sets compressed Parameter for profisafe communication.
        /// See <see cref="FPar"/>
        /// </summary>
        public FPar FPar { get; set; }

        /// <summary>
        /// Read all registered objects on _servicePort
        /// </summary>
        /// <returns></returns>
        public async Task ReadRegisteredObjectsAsync()
        {
            var msg = new ServicePortListModulesMessage();
            // The returned response is discarded; RegisteredObjectIds is filled by the
            // list-modules handler when such a message is received.
            await ServicePort.WriteAndWaitForResponseAsync(msg).ConfigureAwait(false);
        }

        public Task ResetAsync(bool waitForBootToComplete = true, bool? failOnSensorError = null) =>
            ServicePort.ResetAsync(waitForBootToComplete, failOnSensorError ?? FailOnSensorErrorDuringBoot);

        public bool SensorErrorIsExpected { get; set; }



        #region Event Log


        public async Task EventLogWipeAsync(ushort numberOfRecordsToWipe, int retryCount = 5)
        {
            // Refuses to send when the port is disconnected instead of letting the ack wait run
            // into a timeout.
            if(!IsConnected) throw new NotSupportedException("Not connected!");
            // The third argument is true only when retryCount has reached 0, so only the final
            // attempt runs with that flag set. Example: retryCount 5 allows the wipe to be sent up
            // to six times, with counts 5, 4, 3, 2, 1 and 0.
            var ack = await ServicePort.WriteAndWaitForAckAsync(new ServicePortEventLogWipeMessage(numberOfRecordsToWipe), 1, retryCount == 0).ConfigureAwait(false);
            if (ack.Operation == eServicePortOperation.Nack)
            {
                Log.LogWarning($"Got Nack on Eventlog wipe message - Nack error code 0x{ack.Data.AsHexString("{1}", "")}. Retrying {retryCount} more times");
                // A short pause before recursing with one fewer retry gives the unit time before
                // the next wipe request.
                await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
                await EventLogWipeAsync(numberOfRecordsToWipe, retryCount - 1).ConfigureAwait(false);
            }
        }
        #endregion

        #region Diagnostic Manually

        // NOTE: Diagnostics is interpreted by messages sent / status returned on Request info.
        // This is a request method that queries specific diagnostics information by requesting it

        /// <summary>
        ///     Reads the diagnostics entry requested by type and index. The return value is a list of full bytes.
        ///     Remember to cast this to the entry proper object.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="entryIndex"></param>
        /// <returns>DiagnosticEntry.</returns>
        public async Task<DiagnosticInfo> ReadDiagnosticsEntryFullAsync(eDiag entryType, ushort entryIndex)
        {
            // The first chunk, read at offset 0, is parsed as a header only to learn ByteCount.
            // Later reads continue at an offset equal to the bytes collected so far, until the
            // total reaches ByteCount.
            ushort offset = 0;
            var headerInfo = new DiagnosticInfo(await ReadDiagnosticEntryAsync(entryType, entryIndex, offset), true);
            var bytes = new List<byte>();
            // The buffer is seeded with the header's re-serialized bytes, not the raw first reply,
            // so the next offset is the length of AsBytes(). Example: a 12-byte header with
            // ByteCount 30 reads at offset 12, then at the new length, until 30 or more bytes are
            // held.
            bytes.AddRange(headerInfo.AsBytes());
            while (bytes.Count < headerInfo.ByteCount)
            {
                bytes.AddRange(await ReadDiagnosticEntryAsync(entryType, entryIndex, (ushort)bytes.Count));
            }
            // The final parse uses false, so the whole byte list is interpreted as a complete
            // entry rather than a header.
            return new DiagnosticInfo(bytes, false);
        }

        /// <summary>
        /// Reads partial diagnostic entry.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="entryIndex">Index of the entry.</param>
        /// <param name="entryOffset">The entry offset.</param>
        /// <returns></returns>
        public async Task<List<byte>> ReadDiagnosticEntryAsync(eDiag entryType, ushort entryIndex, ushort entryOffset)
        {
            // Payload layout is the entry type as one byte, then the entry index, then the byte
            // offset, each ushort encoded by the AsBytes extension.
            var payload = new List<byte> { (byte)entryType };
            payload.AddRange(entryIndex.AsBytes());
            payload.AddRange(entryOffset.AsBytes());

            // The read attribute is looked up by name in this unit's attribute registry, so it
            // follows whatever ids that registry assigns.
            var msgReq = new ServicePortMessage(ServicePortAttributeRegistry.GetAttribute(this, "DIAGNOSTICS_ATTRID_READ", "MODULE_ID_DIAGNOSTICS"), eServicePortOperation.Read, payload);
            var msgRep = await ServicePort.WriteAndWaitForAckAsync(msgReq);

            // The data comes from the reply returned by the ack wait; no separate response message
            // is awaited.
            return msgRep.Data;
        }

        /// <summary>
        ///     Reads the eventlog records on the UUT.
        /// </summary>
        /// <param name="maxRecordsToRead">A maximum of records to read.</param>
        /// <returns>list of records from eventlog.</returns>
        public async Task<IList<eventlog_record_t>> ReadEventlogRecordsAsync(int maxRecordsToRead)
        {
            // Reads the record count and the latest index first, then fetches up to
            // maxRecordsToRead records ending at latest_index. A count of zero or a maximum of
            // zero returns an empty list.
            var entries = new List<eventlog_record_t>();

            var evLogCounters = await ServicePort.WriteAndWaitForResponseAsync(new ServicePortEventLogCountMessage());
            // Counting i down from n-1 to 0 fetches records oldest first, so the list ends with
            // the newest record.
            for (var i = Math.Min(maxRecordsToRead, (ushort)evLogCounters.count) - 1; i >= 0; i--)
            {
                // The ushort cast wraps below zero. Example: latest_index 3 and five records read
                // indices 65535, 0, 1, 2, 3.
                var index = (ushort)((ushort)evLogCounters.latest_index - i);
                var msgRep = await ServicePort.WriteAndWaitForResponseAsync(new ServicePortEventLogRecordMessage(index));
                entries.Add(msgRep.Entry);
            }
            return entries;
        }

        #endregion

        /// <summary>
        /// Raised only from the LastOpticalOutput setter and awaited by
        /// WaitForNextOpticalMeasureAsync.
        /// </summary>
        public event EventHandler<OpticalOutEventArgs> OpticalOutputChanged;

        public sensor_output_t LastSensorOutput
        {
            get { return _lastSensorOutput; }
            private set
            {
                if (Equals(value, _lastSensorOutput))
                    return;
                // Normal readings (diag status WCI_DIAG_NULL) log at Debug, while any diagnostic
                // state, including a null value, logs at the higher Log level.
                var msgLevel = value?.DiagStatus == eWciDiag.WCI_DIAG_NULL ? eLogLevel.Debug : eLogLevel.Log;
                Log.Log(msgLevel, $"{nameof(LastSensorOutput)} changed:{_lastSensorOutput}=>{value}");
                _lastSensorOutput = value;
                OnPropertyChanged();
            }
        }

        public optical_output_t LastOpticalOutput
        {
            get { return _lastOpticalOutput; }
            // The setter is public, but it still ignores values equal to the current one.
            set
            {
                if (Equals(value, _lastOpticalOutput))
                    return;
                // An output with the same measurement timestamp counts as a repeat of the same
                // measurement and raises nothing, even when other fields differ.
                if (Equals(value?.last_measured_data?.timestamp, _lastOpticalOutput?.last_measured_data?.timestamp))
                    return;
                _lastOpticalOutput = value;
                OnPropertyChanged();
                // Fires after the property change so event waiters see the new value already
                // stored in LastOpticalOutput.
                OpticalOutputChanged?.Invoke(this, new OpticalOutEventArgs(value));
            }
        }

        /// <summary>
        /// Makes sure the calibration data in EEPROM equals the default calibration data of the unit, writes it otherwise.
        /// </summary>
        /// <param name="skipReset">If true, the unit is not reset after writing calibration data.</param>
        /// <returns>true if the data was already correct, false if it was written, null if it could not be checked.</returns>
        public async Task<bool?> EnsureDefaultCalibrationDataAsync(bool skipReset = false)
        {
            // Returns true when EEPROM already holds the defaults, null when the firmware cannot
            // read EEPROM, and false after writing. An unknown IsFullDiag throws before anything
            // is sent.
            Log.LogDebug($"EnsureDefaultCalibrationDataAsync() - Device FirmwareInfo:{FirmwareInfo}");
            if (FirmwareInfo?.IsFullDiag == null)
                throw new NotSupportedException("Need to know if DUT is running FullDiag - make sure the FirmwareInfo property is set!");
            if (FirmwareInfo.IsFullDiag == false)
            {
                Log.LogInfo("DUT is running SIL2 firmware, cannot read EEPROM. Therefore cannot ensure default calibration");
                return null;
            }
            try
            {
                var calDataInfo = await ReadAttributeAsync<ServicePortMessage>("SP_ATTRID_CALDATA_INFO");
                // Only calibration whose source is reported as autoconverted is compared; any
                // other source, or a null value, skips straight to writing the defaults.
                var calDataSource = (enum_t)calDataInfo.ParsedPayload["source"];
                if (!(calDataSource.Value is null) && calDataSource.Value == (SafeEnum)caldata_source_t.caldata_source_autoconverted)
                {
                    var firstPage = await ServicePort.WriteAndWaitForResponseAsync(
                        new ServicePortEepromMessage(eEepromPages.Rev2Calibration, 0, null));
                    var currentFirstPart = firstPage.Data.Select(b => (uint8_t)b).ToArray();
                    // The first EEPROM page is compared with as many leading default bytes as the
                    // page returned. The second page is compared with all the remaining default
                    // bytes.
                    var defaultFirstPart = (await GetDefaultCalibrationDataAsync()).Take(currentFirstPart.Length);
                    if (currentFirstPart.SequenceEqual(defaultFirstPart))
                    {
                        var secondPage = await ServicePort.WriteAndWaitForResponseAsync(
                            new ServicePortEepromMessage(eEepromPages.Rev2CalibrationEnd, 0, null));
                        var currentSecondPart = secondPage.Data.Select(b => (uint8_t)b).ToArray();
                        // The defaults are fetched a second time here, which repeats the MAC
                        // lookup work inside GetDefaultCalibrationDataAsync.
                        var defaultSecondPart = (await GetDefaultCalibrationDataAsync()).Skip(currentFirstPart.Length);
                        if (currentSecondPart.SequenceEqual(defaultSecondPart))
                        {
                            Log.LogDebug("Current calibration data look correct - skipping write of calibration data");
                            return true;
                        }
                    }
                }
            }
            catch (CalibrationException)
            {
                Log.LogDebug("CalibrationException in EnsureDefaultCalibrationDataAsync");
                // A CalibrationException means no default data exists for this unit, so it
                // propagates instead of falling through to a write that would fail the same way.
                throw;
            }
            catch (Exception ex)
            {
                // Any other read or parse failure is only logged, and control continues to the
                // write below as if the data differed.
                Log.LogInfo("Error reading current caldata - is normal if EEPROM has been tampered/is uninitialized. Error was: {0}", ex);
            }
            await WriteDefaultCalibrationDataAsync(skipReset);
            return false;
        }

        public async Task WriteDefaultCalibrationDataAsync(bool skipReset = false)
        {
            // Fetching the defaults may itself query the MAC, wait, or reset the unit before the
            // write begins.
            var bytes = await GetDefaultCalibrationDataAsync();
            await WriteOldCalibrationDataAndResetAsync(bytes, skipReset).ConfigureAwait(false);
        }

        public class OpticalOutEventArgs : EventArgs
        {
            public OpticalOutEventArgs(optical_output_t opticalOut)
            {
                OpticalOut = opticalOut;
            }

            public optical_output_t OpticalOut { get; }
        }

        /// <summary>
        /// Queries the MAC when it is unknown. If the MAC still reads all FF, it waits 30 s and
        /// retries, and if that fails it resets the unit, waits 20 s and reads once more. Whatever
        /// MAC text results, possibly null, is then used for the lookup.
        /// </summary>
        public virtual async Task<uint8_t[]> GetDefaultCalibrationDataAsync()
        {
            if (HardwareInfo == null || !HardwareInfo.HasMAC)
            { //Query mac
                Log.LogDebug($"MAC address not known - querying");
                await ReadMACAsync();
            }

            if (HardwareInfo?.MACisFF ?? false)
            {
                Log.LogDebug("MAC address not known - but not set by Modem - Waiting 30 seconds to retry");
                await Task.Delay(TimeSpan.FromSeconds(30));
                await ReadMACAsync();

                if (HardwareInfo?.MACisFF ?? false)
                {
                    var waitTime = TimeSpan.FromSeconds(20);
                    Log.LogDebug($"MAC address is still FF* (not set by Modem) - Will try to reset and wait for {waitTime.TotalSeconds:F} seconds");
                    await ResetAsync();
                    await Task.Delay(waitTime);
                    await ReadMACAsync();
                }
            }
            return await DefaultCalibrationDataForMacAsync(HardwareInfo?.MACasText);
        }

        /// <summary>
        /// Looks up calibration bytes for a MAC text in a fixed table of hex strings. Unknown MACs
        /// fall back to an environment variable on a developer machine and otherwise throw
        /// CalibrationException. One table entry reuses another entry's bytes and logs a warning.
        /// </summary>
        protected virtual async Task<uint8_t[]> DefaultCalibrationDataForMacAsync(string macAsText)
        {
            switch (macAsText)
            {
                case "0022FF000002328C":
                    return "40000140E8887CA8BE666636C07B144EC0F628DC3FCDCCCC3D00000000DB9FBDBC00000000CDCCCC3D0000000050E4793F7BCA983F00C60300EFDA00000000BD".AsUint8Array();
                case "0022FF000002421C":
                    return "40000100F61C43803D6EBF7CC0C44258C0713D4F40774CBD3DD5E8D53825A776BD0F7EE2B827F8A63D5A85CD38C458723FB3EC953F06840400BDD800000000EC".AsUint8Array();
                case "0022FF0000023EBF":
                    Log.LogWarning("Correct calibration data for this unit is unknown - using values from SN358 - MAY NOT WORK!!");
                    return "40000100F61C43803D6EBF7CC0C44258C0713D4F40774CBD3DD5E8D53825A776BD0F7EE2B827F8A63D5A85CD38C458723FB3EC953F06840400BDD800000000EC".AsUint8Array();
                case "0022FF0000023231":
                    return "40000100025DAA12BE681F1DC0DA5860C0E8491F405AB8AC3DABC8E838904946BD62BE3CB85E63973D2829B03870EB723FE6E7963F077B0400A5DA000000009A".AsUint8Array();
                case "0022FF0000023226":
                    return "40000100EA0A9EA2BE70EF45C04B0571C005874440D9AFBB3D87C01139B0FF3ABD82A87BB7677FA03D0F7BA1389DA0713FF06C933F00C6030028DA00000000B2".AsUint8Array();
                case "0022FF000002262C":
                    return "40000100FAD2E25CBF75E433C0365A39C084F4004064ACB63D389ECF38B9E177BD282930B8B75F9E3DEE9323383336743FA14D943F076A0500C8D800000000BB".AsUint8Array();
                case "0022FF00000211D5":
                    return "4000010000116D97BE7F882DC0C89A4BC0A6B6FE3F20B4BE3D9C53C936406C29BD6AF72BB805FDA53DD6E594387F327A3F8E21983F04930500B5D900000000D3".AsUint8Array();
                case "0022FF000002361F":
                    return "40000100F3492A13BF41BA3CC034CB94C03CF996403F56B03D87C0113963EE1ABD20F040B9FC389A3D7233DC385936733F1041953FFD340400D8D800000000D8".AsUint8Array();
                case "0022FF0000027622":
                    return "40000700F3E1EAE0BDD23C26C0626448C02E76BB3F34A5B53D40DA7F3808FC21BD65D913B995BBAF3D82A8FB37CFEA783FA2299B3F068E050040D70000000012".AsUint8Array();
                default:
                    if (EnvironmentHelper.IsRunningOnDeveloperMachine)
                    {//Try to see if we have the calibration data as env var - only if running on a developer PC
                        // Rem set CALIBRATION_0022FF0000027622=40000200061DA93E7931D5CD58BCCE0EC008F39E0596F2BB3F9931A43C91F2BBC08824083F35CC23BAC50B5F46F187B747D4F5B2660997BABCFE02002D17231880A3B6E421D800000000B2
                        var calibrationInfoFromEnv = EnvironmentHelper.GetEnvironmentVariable($"CALIBRATION_{macAsText}", "");
                        if (!string.IsNullOrEmpty(calibrationInfoFromEnv))
                        {
                            Log.LogWarning($"Running on developer machine, using dev calibration {calibrationInfoFromEnv}");
                            return calibrationInfoFromEnv.AsUint8Array();
                        }
                    }
                    // The hardware-id read is sent so the exception text can include the serial
                    // number if HardwareInfo has been updated with it by then.
                    if (HardwareInfo?.SerialNumber == null)
                    {
                        Log.LogDebug($"SerialNumber not known - querying");
                        await ServicePort.WriteAndWaitForAckAsync(new ServicePortMessage(ServicePortAttribute.HwId,
                            eServicePortOperation.Read));
                    }
                    throw new CalibrationException(
              $@"The calibration is not found in lookup of device with MAC: {macAsText ?? "Unknown MAC"}.
Device serial number is {HardwareInfo?.SerialNumber?.ToString() ?? "unknown"}.
Please create new calibration data by:
    1.	Open Matlab, go to SVN folder SVN_ROOT\matlab\calibration 
    2.Load the calibration data: load('T:\GS Teknisk\MeasurementData\Calibration\CalibrationSettings\calibdata_for_sensor.mat') 
    3.Convert it to EEPROM: old_calibration_c_struct_to_hex(old_calibration_c_struct(new_calib, 1)) 
");
            }

        }


        private async Task ReadMACAsync()
        {
            // The MAC request is built with the firmware version number, so the version is read
            // first when it is not yet known.
            if (FirmwareInfo?.VersionNumber == null)
                FirmwareInfo = (await this.ReadAttributeAsync<ServicePortVersionMessage>(ServicePortAttribute.VersionAttribute)).FirmwareInfo;
            var msgReq = new ServicePortMacMessage(FirmwareInfo?.VersionNumber);
            var msgRep = await ServicePort.WriteAndWaitForAckAsync(msgReq);
            // The ack reply carries the MAC, and UpdateHwInfo stores it in HardwareInfo.
            UpdateHwInfo(msgRep);
        }


        /// <summary>
        /// Writes the first 32 bytes to the first calibration page, then the remaining bytes to the
        /// end page, in that order. Unless skipReset is set, it triggers a calibration reset and
        /// waits up to 60 s for the reboot.
        /// </summary>
        private async Task WriteOldCalibrationDataAndResetAsync(uint8_t[] value, bool skipReset)
        {
            await ServicePort.WriteAndWaitForAckAsync(
                new ServicePortEepromMessage(eEepromPages.Rev2Calibration, 0, value.Take(32)))
                             .ConfigureAwait(false);

            //The second part of the calibration data is very dependent not only on the MAC address but also the range that the unit is
            //currently configured to that even so much that if the units is set to 0-5ppm then another part of the calibration data
            //is expected to be written which does not work in well documented and well described general procedure. There by we don't provide
            //the rest of this and it is trusted and expected that the calibration data shall not be dependent in the range parameters and be general
            await ServicePort.WriteAndWaitForAckAsync(
                new ServicePortEepromMessage(eEepromPages.Rev2CalibrationEnd, 0, value.Skip(32))).ConfigureAwait(false);
            if (!skipReset)
            {
                await WaitForRebootAsync(() => ServicePort.WriteAndWaitForAckAsync(
                            new ServicePortMessage(
                                ServicePortAttribute.CalReset, eServicePortOperation.Write)), TimeSpan.FromSeconds(60))
                        .ConfigureAwait(false);
            }
        }


        public virtual async Task ForceSensorOnAsync(int maxRetries = 2,
                                                     TimeSpan? timeout = null,
                                                     IEnumerable<ServicePortAttribute> subscribeAttributes = null)
        {
            // Normalizing to a list means the attributes are enumerated once for logging, once for
            // Any and once per subscribe message.
            var attrs = subscribeAttributes as IList<ServicePortAttribute> ??
                        subscribeAttributes?.ToList() ??
                        new List<ServicePortAttribute>();
            Log.LogInfo($"{nameof(ForceSensorOnAsync)}({maxRetries},{timeout},{string.Join(",", attrs.Select(attr=>attr.AttributeIdString))})");
            // The fixed messages come first: override the connect state so the sensor runs, then
            // set the normal operating mode. Subscriptions, if any, follow.
            var msgs = new List<ServicePortMessage>(ForceSensorOnMessages);
            if (attrs.Any())
            {
                // An unsubscribe precedes the subscribe for the same attributes, so the unit
                // starts a fresh subscription for them.
                msgs.Add(new ServicePortSubscribeMessage(false, attrs));
                msgs.Add(new ServicePortSubscribeMessage(attrs));
            }
            foreach (var msg in msgs)
            {
                // Messages are sent one at a time and each must be acked before the next, keeping
                // the unit's state changes in order.
                await ServicePort.WriteAndWaitForAckAsync(msg, maxRetries, timeout: timeout).ConfigureAwait(false);
            }
        }

        public async Task ResetSensorAsync(IEnumerable<ServicePortAttribute> subscribeAttributes = null)
        {
            Log.LogFunctionCall();
            // Switching the sensor off, pausing two seconds and forcing it on again restarts the
            // sensor without rebooting the unit.
            var sensorOpMessage = new ServicePortMessage(ServicePortAttribute.SensorOpMode, eServicePortOperation.Write).AddUInt16((ushort)sensor_operating_t.SENSOR_OPERATING_OFF);
            await ServicePort.WriteAndWaitForAckAsync(sensorOpMessage);
            await Task.Delay(TimeSpan.FromSeconds(2));
            await ForceSensorOnAsync(maxRetries: 2, subscribeAttributes: subscribeAttributes);
            Log.LogFunctionComplete();
        }


        /// <summary>
        /// Each access builds a new array, so a caller that adds to its copy cannot change what
        /// later calls send.
        /// </summary>
        private static ServicePortMessage[] ForceSensorOnMessages =>
            new[]
            {
                    new ServicePortMessage(ServicePortAttribute.OverrideServiceportConnectState,
                            eServicePortOperation.Write)
                        .AddUInt16((ushort)ServicePortApplicationMessage.serviceport_connect_status_t.ConnectedSensorOverride)
                    ,
                    new ServicePortMessage(ServicePortAttribute.SensorOpMode,
                            eServicePortOperation.Write)
                        .AddUInt16((ushort)sensor_operating_t.SENSOR_OPERATING_NORMAL)
            };


        /// <summary>
        /// Waits for a sensor output newer than the one cached on entry, optionally also meeting
        /// condition, and returns the cached LastSensorOutput afterwards. The default timeout is 30
        /// s with two retries.
        /// </summary>
        public async Task<sensor_output_t> WaitForNextMeasureAsync(Func<sensor_output_t, bool> condition = null,
                                                                   string conditionMsg = null,
                                                                   TimeSpan? timeout = null)
        {
            string conditionDescription;

            if (!_isSubscribedToSensorAttributes)
                await SubscribeToSensorAttributesAsync();

            // The baseline is the cached timestamp, or 0 when nothing has been received. Example:
            // with a baseline of 120, a tick whose cached output still has timestamp 120 is
            // rejected, and one with 121 is accepted if the condition holds.
            var currentTimeStamp = LastSensorOutput?.timestamp.Value ?? 0;
            Log.LogDebug($"WaitForNextMeasure - Previous sensor output was at t={currentTimeStamp}: {LastSensorOutput}");
            conditionDescription = $"a new measurement (where {nameof(LastSensorOutput)}.timestamp != {currentTimeStamp})";
            if (condition != null)
                conditionDescription += $"and {conditionMsg ?? condition.ToString()}";

            bool resubscribed = false;

            await this.ServicePort.WriteAndWaitForResponseAsync<ServicePortMessage>(
                    failOnNack: true,
                    retries: 2,
                    condition: msg =>
                    {
                        // Decisions are taken only at end-of-tick messages, reading the cached
                        // LastSensorOutput that the message handlers keep up to date.
                        if (msg is ServicePortTickMessage tickMessage && tickMessage.IsEndOfTick == true)
                        {
                            /* Kludge for logging when resetting sensor and LastSensorOutput = null*/
                            if (LastSensorOutput == null)
                            {
                                // The first null output triggers one background resubscribe and
                                // keeps waiting; a second null output after that throws, since the
                                // sensor is not publishing.
                                if (resubscribed)
                                {
                                    Log.LogWarning("");
                                    throw new ServicePortException($"{nameof(WaitForNextMeasureAsync)} fails - {nameof(LastSensorOutput)} is still null - sensor is not publishing!!");
                                }

                                resubscribed = true;
                                Log.LogWarning($"{nameof(LastSensorOutput)} is null - error with subscribe?? Issuing a new subscription!");
                                // The resubscribe is not awaited because this lambda runs inside
                                // the response condition; failures are only logged by the
                                // faulted-only continuation.
                                Task.Run(async () =>
                                {
                                    await SubscribeToSensorAttributesAsync();
                                })
                                .ContinueWith(t => Log.LogWarning($"{nameof(SubscribeToSensorAttributesAsync)} failed: Status:{t.Status}, Error: {t.Exception?.Flatten()}"),
                                              TaskContinuationOptions.OnlyOnFaulted);

                                return false;
                            }
                            var err = $"Sensor state is {LastSensorOutput.DiagStatus}(0x{LastSensorOutput.diag_status.Value:X08}), Optical state {LastOpticalOutput?.gascal_out?.DiagAsText}";
                            
                            if (currentTimeStamp == LastSensorOutput.timestamp.Value)
                            {
                                var msgAll = $"Measure is not new - {err}";
                                // A stale timestamp is logged as a warning when the sensor reports
                                // a fault flag or is stopped, and at Info level when the sensor is
                                // merely off. An off sensor keeps the wait going until the
                                // timeout.
                                if (LastSensorOutput.DiagStatus.HasFlag(eWciDiag.WCI_DIAG_F) ||
                                    LastSensorOutput.SensorIsOff ||
                                    LastSensorOutput.SensorIsStopped)
                                {
                                    if (LastSensorOutput.SensorIsOff)
                                        Log.LogInfo($"Sensor is off, {err}");
                                    else
                                        Log.LogWarning(msgAll);
                                    // Power-critical and stopped states end the wait at once with
                                    // SensorStoppedException instead of waiting out the timeout.
                                    if (LastSensorOutput.DiagStatus.HasFlag(eWciDiag.WCI_DIAG_POWER_CRITICAL))
                                        throw new SensorStoppedException($"{nameof(WaitForNextMeasureAsync)} fails - POWER_CRITICAL is set - will take 24h before it clears!", LastSensorOutput);
                                    if (LastSensorOutput.SensorIsStopped)
                                        throw new SensorStoppedException($"{nameof(WaitForNextMeasureAsync)} fails - Sensor is stopped!!", LastSensorOutput);
                                }
                                else
                                    Log.LogDebug(msgAll);
                                return false;
                            }
                            // Only an explicit false from condition rejects a new measurement;
                            // with no condition the null-conditional yields null and the
                            // measurement is accepted.
                            if (condition?.Invoke(LastSensorOutput) == false)
                            {
                                Log.LogDebug($"Measurement is new, but did not satisfy condition {conditionMsg ?? condition.ToString()}), {err}");
                                return false;
                            }
                            return true;
                            
                        }
                        // Any bootloader-module message means the unit rebooted mid-wait, so
                        // waiting further for a measurement is abandoned with an exception.
                        if (msg.ObjectId == eModuleId.MODULE_ID_BOOTLOADER)
                        {
                            Log.LogWarning($"BOOT MESSAGE DETECTED WHILE WAITING FOR NEXT MEASUREMENT!");
                            throw new ServicePortException($"BOOT MESSAGE DETECTED WHILE WAITING FOR NEXT MEASUREMENT!");
                        }
                        return false;
                    }
                    , conditionMsg: conditionDescription
                    , timeout: timeout ?? TimeSpan.FromSeconds(30))
                .ConfigureAwait(false);
            return LastSensorOutput;
        }

        private async Task SubscribeToSensorAttributesAsync()
        {
            // Unsubscribes and then resubscribes every sensor attribute, each step requiring a
            // non-Nack response. The flag is set only after both succeed, so a failure leaves the
            // next measurement wait to try again.
            var attributesToSubscribeTo = this.GetAllSensorAttributes().ToList();
            // Need to unsubscribe and subscribe to contents. We most likely missed it since the payload is changed!
            var stopMessage = new ServicePortSubscribeMessage(false,  attributesToSubscribeTo);
            var startMessage = new ServicePortSubscribeMessage(true,  attributesToSubscribeTo);

            foreach (var message in new[] { stopMessage, startMessage })
            {
                await ServicePort.WriteAndWaitForResponseAsync<ServicePortMessage>(message, failOnNack: true).ConfigureAwait(false);
            }

            _isSubscribedToSensorAttributes = true;
        }

        public async Task<optical_output_t> WaitForNextOpticalMeasureAsync(
            Func<optical_output_t, bool> condition = null, string conditionMsg = null,
            CancellationToken? token = null)
        {
            Log.LogFunctionCall();

            // The caller's condition on optical_output_t is adapted to the event-args type the
            // event waiter expects.
            Func<OpticalOutEventArgs, bool> moreConditions = null;
            if (condition != null)
                moreConditions = args => condition(args.OpticalOut);
            try
            {
                var output = await OpticalOutputChanged.WaitForEventAsync(
                    h => OpticalOutputChanged += h,
                    h => OpticalOutputChanged -= h,
                    Log,
                    token ?? TimeSpan.FromSeconds(90).AsCancellationToken(),
                    null,
                        condition: moreConditions, 
                            eventName: nameof(OpticalOutputChanged),
                            conditionMsg: conditionMsg
                );
                return output.OpticalOut;
            }
            finally
            {
                Log.LogFunctionComplete();
            }
        }

        #region BootLoader support

        public IBootloader BootLoader
        {
            get { return _bootLoader; }
            // Swapping disposes the old bootloader after unhooking it, so its disposal cannot
            // reach OnBootLoaderPropertyChanged. The new bootloader is hooked and given the
            // current port before listeners are notified.
            set
            {
                if (Equals(value, _bootLoader))
                    return;
                // Replacing a bootloader with one of the same type name is logged at Debug; a
                // change of type is logged at Info.
                if (_bootLoader?.GetType().Name == value.GetType().Name)
                    Log.LogDebug("Bootloader {0} to {1}", _bootLoader == null ? "set" : "changed", value.GetType().Name);
                else 
                    Log.LogInfo("Bootloader {0} to {1}", _bootLoader == null ? "set" : "changed", value.GetType().Name);
                if (_bootLoader != null)
                {
                    _bootLoader.PropertyChanged -= OnBootLoaderPropertyChanged;
                    _bootLoader.Dispose();
                }
                _bootLoader = value;
                _bootLoader.PropertyChanged += OnBootLoaderPropertyChanged;
                _bootLoader.SetServicePort(ServicePort);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any bootloader property change is treated as a reboot and clears the cached state. If
        /// the change is IsDisposed, the bootloader is replaced with the other revision, Rev2 to
        /// Rev3 or otherwise to Rev2. The property name is then re-raised on this object.
        /// </summary>
        private void OnBootLoaderPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            RebootDetected();
            if (e.PropertyName == nameof(IBootloader.IsDisposed))
            {
                Log.LogInfo($"Old bootloader ({BootLoader?.GetType().Name}) was disposed");
                if (BootLoader is Rev2Bootloader)
                    BootLoader = new Rev3Bootloader(ServicePort);
                else
                    BootLoader = new Rev2Bootloader(ServicePort);
            }
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Reads Unknown when no bootloader is set; GetFwRevisionAsync checks this value after a
        /// timeout.
        /// </summary>
        [Obsolete]
        public eBootLoaderState BootLoaderState => BootLoader?.BootLoaderState ?? eBootLoaderState.Unknown;

        #endregion



        #region ServicePort support

        /// <summary>
        /// The instance of <see cref="IServicePort"/> to use for communicating with the Gs01.
        /// </summary>
        /// <value>The service port.</value>
        public IServicePort ServicePort
        {
            get { return _servicePort; }
            // Rejects null, then detaches the three handlers from the old port before attaching
            // them to the new one, so a port is never subscribed twice. The bootloader is pointed
            // at the new port as well.
            protected set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(ServicePort));

                if (_servicePort != null)
                {
                    _servicePort.MessageReceived -= OnServicePortMessageReceived;
                    _servicePort.TextReceived -= OnServicePortTextReceived;
                    _servicePort.ConnectionStatusChanged -= OnConnectionStatusChanged;
                }
                _servicePort = value;
                BootLoader?.SetServicePort(value);
                
                _servicePort.MessageReceived += OnServicePortMessageReceived;
                _servicePort.TextReceived += OnServicePortTextReceived;
                _servicePort.ConnectionStatusChanged += OnConnectionStatusChanged;
            }
        }

        private void OnServicePortTextReceived(object sender, SerialTextReceivedEventArgs e)
        {
            // Unlike the watcher in WaitForRebootAsync, this matches the version banner within a
            // single text chunk only and stores the captured text as FirmwareInfo.
            var m = Regex.Match(e.NewData, @"(GS01 Wireless Gas Detector Software Version v\d+\.\d+\.\d+\.\d+.*)");
            if (m.Success)
                FirmwareInfo = new FirmwareInfo(m.Groups[1].Value);
        }

        private void OnConnectionStatusChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsConnected));
        }

        #endregion

        /// <summary>
        /// Clears everything that a reboot invalidates. LastSensorOutput goes through its setter
        /// and so raises PropertyChanged, while the optical output is cleared through its field
        /// without events.
        /// </summary>
        private void RebootDetected()
        {
            Log.Log(eLogLevel.Log, $"{nameof(RebootDetected)} - resetting internal state");
            _isSubscribedToSensorAttributes = false;
            LastReceivedJoinStatus = null;
            LastReceivedContractStatus = null;
            LastSensorOutput = null;
            _lastOpticalOutput = null;
        }

        /// <summary>
        ///     Gets or sets the type of the fw.
        /// </summary>
        /// <value>The type of the fw.</value>
        public eFirmwareType FirmwareType { get; set; }

        /// <summary>
        /// Reads the version from the unit and stores it in FirmwareInfo, which may replace the
        /// bootloader, then returns the version text.
        /// </summary>
        public async Task<string> GetFwRevisionAsync(TimeSpan? timeout = null)
        {
            try
            {
                var versionRequestMsg = new ServicePortVersionMessage();
                var response = await ServicePort.WriteAndWaitForResponseAsync(versionRequestMsg,
                    timeout: timeout).ConfigureAwait(false);
                if (response == null)
                    throw new NullReferenceException($"{nameof(response)} was null! Should not happen!");
                FirmwareInfo = response.FirmwareInfo;
                return FirmwareInfo.Version;
            }
            catch (TimeoutException)
            {
                // On a timeout with no known bootloader state, two "?" commands are written to the
                // port before the timeout is rethrown to the caller.
                if (BootLoaderState == eBootLoaderState.Unknown) //Sometimes when drivers are freshly reset/services and flash is fully erased the serial initial messages are not sent automatically.
                {
                    Log.LogWarning("Timed out trying to get FirmwareInfo. Checking if we are in bootloader");
                    ServicePort.WriteCommand("?");
                    ServicePort.WriteCommand("?");
                }
                throw;
            }
        }

        public async Task FlashFirmwareAsync(string pathToGsBinFile = null)
        {
            // A null path is passed on as is, leaving FirmwareInfo to derive the file from
            // FirmwareType.
            var firmwareInfo = new FirmwareInfo(FirmwareType, pathToGsBinFile);
            await FlashFirmwareAsync(firmwareInfo).ConfigureAwait(false);
        }
        public async Task FlashFirmwareAsync(FirmwareInfo firmwareInfo, Action<FirmwareDownloadEventArgs> progressHandler = null)
        {
            if (firmwareInfo == null)
                throw new ArgumentNullException(nameof(firmwareInfo));
            Log.LogInfo($"Flashing firmware {firmwareInfo.VersionNumber}...");
            // A new flashing helper instance is taken from IoC for every call rather than a cached
            // one.
            var flasher = IoC.GetInstanceWithoutCaching<IGs01BootloaderHelper>();
            await flasher.FlashFirmwareAsync(this, firmwareInfo, progressHandler, FailOnSensorErrorDuringBoot);
            // FirmwareInfo is updated only after flashing returns without an exception, which also
            // rebuilds the bootloader for the new firmware.
            FirmwareInfo = firmwareInfo;
        }

        /// <summary>
        /// Derived drivers can override this to tolerate sensor errors during boot; it is the
        /// default for both ResetAsync and flashing.
        /// </summary>
        protected virtual bool FailOnSensorErrorDuringBoot => true;

        /// <summary>
        /// Ensures the the device is running the right FirmwareVersion, if not it will be re-flashed to the specified version.
        /// </summary>
        /// <remarks>
        /// This method should not be used if Diag is disabled or if the DUT cannot be read. The method automatically figures
        /// out which firmware to use.
        /// If the FW should be flashed despite the unit is running it - as opposed to EnsureCorrectFirmware() - use <see cref="FlashFirmwareAsync(string)"/>
        /// instead.
        /// </remarks>
        /// <param name="firmwareToFlash"></param>
        /// <param name="fwType"></param>
        public async Task<bool> EnsureCorrectFirmwareAsync(string firmwareToFlash = null, eFirmwareType? fwType = null)
        {
            // A given fwType is stored in FirmwareType and stays in effect for later calls.
            // Returns false when the unit already runs the requested firmware and true after
            // flashing.
            if (fwType != null)
                FirmwareType = fwType.Value;
            var versionToFlash = new FirmwareInfo(FirmwareType, firmwareToFlash);

            try
            {
                await GetFwRevisionAsync().ConfigureAwait(false);
                // Equality between the requested and the reported FirmwareInfo decides whether to
                // flash; the comparison is defined by FirmwareInfo.
                if (Equals(versionToFlash, FirmwareInfo))
                {
                    Log.LogDebug("DUT is allready running {0} - no need to flash", FirmwareInfo);
                    return false;
                }
                Log.LogInfo("DUT firmware is running {0} - upgrading to {1} using '{2}'...", FirmwareInfo,
                    versionToFlash, firmwareToFlash ?? FirmwareInfo?.FileName ?? "Unknown .gsbin file location");
            }
            catch (TimeoutException)
            { //stuck in bootloader - consistently seen on new SIL2 exw units: they run some boot code, then stop and 
                Log.LogWarning("Timed out trying to get FwRevision - starting FW download...");
            }
            await FlashFirmwareAsync(firmwareToFlash).ConfigureAwait(false);
            return true;
        }


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion



        #region Read Attributes

        /// <summary>
        /// Send a read request (without data/payload) and await the response from Gs01.
        /// </summary>
        /// <param name="objectId">The ObjectId (to get the AttributeId from).</param>
        /// <param name="attributeId">The AttributeId.</param>
        /// <returns></returns>
        public Task<ServicePortMessage> ReadAttributeAsync(eModuleId objectId, byte attributeId)
        {
            // Resolves the module and attribute ids through this unit's registry before sending a
            // read with no payload.
            var attribute = ServicePortAttributeRegistry.GetAttribute(AttributeRegistry, objectId, attributeId);
            return ReadAttributeAsync<ServicePortMessage>(attribute);
        }
        /// <summary>
        /// Send a read request (without data/payload) and await the response from Gs01.
        /// </summary>
        /// <typeparam name="T">The expected response type.</typeparam>
        /// <param name="objectId">The ObjectId (to get the AttributeId from).</param>
        /// <param name="attributeId">The AttributeId.</param>
        /// <returns></returns>
        public Task<T> ReadAttributeAsync<T>(eModuleId objectId, byte attributeId) where T : ServicePortMessage
        {
            // Same lookup as the untyped overload, but the response is returned as the requested
            // message type T.
            var attribute = ServicePortAttributeRegistry.GetAttribute(AttributeRegistry, objectId, attributeId);
            return ReadAttributeAsync<T>(attribute);
        }
        /// <summary>
        /// Send a read request (without data/payload) and await the response from Gs01.
        /// </summary>
        /// <param name="attributeId">The AttributeId string.</param>
        /// <param name="moduleIdString">the string id of the module (if null, will be derived from attributeString).</param>
        /// <returns></returns>
        public Task<ServicePortMessage> ReadAttributeAsync(string attributeId, string moduleIdString=null)
        {
            // The module id may be null, in which case the registry lookup resolves the module
            // from the attribute string.
            var attribute = ServicePortAttributeRegistry.GetAttribute(AttributeRegistry, moduleIdString, attributeId);
            return ReadAttributeAsync(attribute);
        }

        /// <summary>
        /// The registry is fetched again on every access, so it follows whatever
        /// ServicePortAttributeRegistry returns for this unit at that time.
        /// </summary>
        private IServicePortAttributeRegistry AttributeRegistry => ServicePortAttributeRegistry.GetRegistry(this);
        /// <summary>
        /// Send a read request (without data/payload) and await the response from Gs01.
        /// </summary>
        /// <param name="attribute">The attribute to read.</param>
        /// <returns></returns>
        public Task<ServicePortMessage> ReadAttributeAsync(ServicePortAttribute attribute) => ReadAttributeAsync<ServicePortMessage>(attribute);
        /// <summary>
        /// Send a read request (without data/payload) and await the response from Gs01.
        /// </summary>
        /// <typeparam name="T">The expected response type.</typeparam>
        /// <param name="attribute">The attribute to read.</param>
        /// <returns></returns>
        public async Task<T> ReadAttributeAsync<T>(string attribute) where T : ServicePortMessage
        {
            // Builds the read message directly from the attribute string, without the registry
            // lookup used by the id-based overloads.
            return await ServicePort.WriteAndWaitForResponseAsync<ServicePortMessage, T>(new ServicePortMessage(attribute, eServicePortOperation.Read)).ConfigureAwait(false);
        }
        /// <summary>
        /// Send a read request (without data/payload) and await the response from Gs01.
        /// </summary>
        /// <typeparam name="T">The expected response type.</typeparam>
        /// <param name="attribute">The attribute to read.</param>
        /// <returns></returns>
        public async Task<T> ReadAttributeAsync<T>(ServicePortAttribute attribute) where T : ServicePortMessage
        {
            // Sends a payload-less read for the attribute and waits for a response of type T.
            return await ServicePort.WriteAndWaitForResponseAsync<ServicePortMessage, T>(new ServicePortMessage(attribute, eServicePortOperation.Read)).ConfigureAwait(false);
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            // Includes the connection and join flags, so the text reflects live port state and
            // cached status at the moment it is called.
            return $"GS01: Name: {Name}, TagName: {TagName}, IsJoined: {IsJoined}, HasContracts: {HasContracts}, IsConnected: {IsConnected}, FirmwareInfo: {FirmwareInfo}, HardwareInfo: {HardwareInfo}, FirmwareType: {FirmwareType}";
        }

        #endregion

        #region Enums

        /// <summary>
        /// Selects which firmware image FlashFirmwareAsync and EnsureCorrectFirmwareAsync build a
        /// FirmwareInfo for.
        /// </summary>
        public enum eFirmwareType
        {
            Unknown,
            Release,
            SIL2,
            SIL2FullDiag,
            Production
        }

        #endregion

    }

}
