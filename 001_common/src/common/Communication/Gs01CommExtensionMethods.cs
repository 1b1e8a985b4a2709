/*
 * Extension methods that drive a GS01 device's communication setup over its service port: reading
 * and writing F-Par safety parameters, writing default communication attributes, choosing the
 * gateway type, provisioning network id, join key and tag, and waiting for the ISA join and
 * contract status. Most operations write a request and then wait for an acknowledgement, a
 * response or a publish. Several read the value back or compare it with a snapshot to decide
 * whether a write or reset is needed. Higher-level flows such as EnsureJoinAndContractStatusAsync
 * chain these steps in a fixed order: gateway type, factory default, provision, reset, join,
 * contract. Devices that implement IHasFpar get their cached F-Par refreshed after each F-Par
 * read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.Profisafe.DataFormat;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.communication;
using common.ServicePort.Messages;
using common.Properties;
using common.Communication.GSAP;
using common.Utilities;
using log4net;
using static common.Communication.Profisafe.DataFormat.FPar;
using static common.Properties.CommonSettings;
using static common.Communication.GSAP.eGsap;

namespace common.Communication
{
    public static partial class Gs01CommExtensionMethods
    {
        public static async Task<ServicePortMacMessage> ReadMacAsync([NotNull]this GS01Base gs01)
        {
            if(gs01 == null)
                throw new ArgumentNullException(nameof(gs01));
            // The MAC attribute is chosen from the firmware version number, which is passed as
            // null when FirmwareInfo has not been loaded yet.
            return await gs01.ReadAttributeAsync<ServicePortMacMessage>(ServicePortAttribute.GetMac(gs01.FirmwareInfo?.VersionNumber));
        }

        public static async Task<ServicePortCommFParMsg> ReadFParAsync([NotNull]this GS01Base gs01)
        {
            if (gs01 == null)
                throw new ArgumentNullException(nameof(gs01));
            gs01.Log.LogDebug("Reading F-Par from device.");
            // A read request carries only the Read operation; the device answers with the full
            // F-Par block, and the response waits at most five seconds.
            var fparMessage = new ServicePortCommFParMsg()
            {
                Operation = eServicePortOperation.Read
            };
            var response = await gs01.ServicePort.WriteAndWaitForResponseAsync(fparMessage,timeout:TimeSpan.FromSeconds(5)).ConfigureAwait(false);
            // Each read refreshes the device's cached F-Par, so callers of GetFParAsync or
            // SetFparAsync keep the cache current without extra work.
            UpdateFpar(gs01, response);
            return response;
        }

        private static void UpdateFpar(GS01Base gs01, ServicePortCommFParMsg servicePortCommFParMsg)
        {
            // Only devices implementing IHasFpar keep an F-Par copy; for any other GS01Base the
            // read result is returned but not cached.
            if(gs01 is IHasFpar hasFpar)
                hasFpar.FPar = servicePortCommFParMsg.FParam;
        }

        public static async Task<FPar> GetFParAsync(this GS01Base gs01)
        {
            ServicePortCommFParMsg ret = await ReadFParAsync(gs01);
            return ret.FParam;
        }

        public static async Task SetDefaultFParAsync(this GS01Base gs01, bool resetFapp = true)
        {
            // Reads the live F-Par first so fields not covered by the defaults keep their current
            // values in the written message.
            var current = (await ReadFParAsync(gs01).ConfigureAwait(false));
            // save incase we need to reset
            var currentBeforeChange = new ServicePortCommFParMsg(current.Data);
            // Only Destination, Source, IPar0 and the watchdog timeout are replaced with the
            // Rev3_1 defaults; IPar and WatchDog are narrowed to byte and ushort.
            current.Operation = eServicePortOperation.Write;
            current.Destination = DefaultCommunicationSettings.Rev3_1.FPar.Destination;
            current.Source = DefaultCommunicationSettings.Rev3_1.FPar.Source;
            current.IPar0 = (byte)DefaultCommunicationSettings.Rev3_1.FPar.IPar;
            current.WDtimeout = (ushort)DefaultCommunicationSettings.Rev3_1.FPar.WatchDog;

            await gs01.ServicePort.WriteAndWaitForAckAsync(current).ConfigureAwait(false);
            // Waits two seconds after the acknowledged write before comparing and possibly
            // resetting.
            await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);

            // The Write operation is cleared before comparing with the snapshot, so the comparison
            // is not made against a Write-marked message.
            current.Operation = eServicePortOperation.Unkown;
            // A reset is issued only when at least one default differed from the stored value and
            // resetFapp is true; unchanged parameters skip the reset.
            if (!currentBeforeChange.Equals(current) & resetFapp)
                await gs01.ResetAsync(true).ConfigureAwait(false);

            // Reads back after the write and optional reset so the cached F-Par reflects what the
            // device now holds.
            current = await ReadFParAsync(gs01).ConfigureAwait(false);
            UpdateFpar(gs01, current);
        }

        public static async Task SetDefaultConfigAndResetAsync(this GS01Base gs01)
        {
            // The firmware version is needed further down to decide whether blindspot settings
            // apply, so it is fetched first when unknown.
            if(gs01.FirmwareInfo?.VersionNumber == null)
                await gs01.GetFwRevisionAsync().ConfigureAwait(false);

            // Join frequency, contract frequency, reconnect factor and communication timeout are
            // written one after another, each awaited before the next.
            await gs01.WriteAttributeAsync(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_JOIN_FREQ"), DefaultCommunicationSettings.Rev3_1.JoinFrequency).ConfigureAwait(false);
            await gs01.WriteAttributeAsync(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_CONTRACT_FREQ"), DefaultCommunicationSettings.Rev3_1.ContractFrequency).ConfigureAwait(false);
            await gs01.WriteAttributeAsync(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_RECONNECT_FACTOR"), DefaultCommunicationSettings.Rev3_1.ReconnectFactor).ConfigureAwait(false);
            await gs01.WriteAttributeAsync(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_TIMEOUT"), DefaultCommunicationSettings.Rev3_1.CommunicationTimeout).ConfigureAwait(false);
            // Blindspot settings are written only for firmware 3.1 or later; for example version
            // 3.0.5 skips this step while 3.1.0 runs it.
            if (gs01.FirmwareInfo.VersionNumber >= new Version(3, 1))
                await gs01.SetBlindspotAsync(DefaultCommunicationSettings.Rev3_1.BlindspotSettings).ConfigureAwait(false);
            // The publish factor is written and verified by read-back, then the F-Par defaults are
            // applied, which may reset the device.
            await gs01.SetPublishFactorAsync(DefaultCommunicationSettings.Rev3_1.PublishFactor).ConfigureAwait(false);
            await gs01.SetDefaultFParAsync().ConfigureAwait(false);
        }

        public static async Task ResetFAppAsync(this GS01Base gs01)
        {
            // SIL2 firmware is rejected before anything is sent to the device.
            if (gs01.FirmwareInfo?.FirmwareType == GS01Base.eFirmwareType.SIL2)
                throw new NotSupportedException("Cannot write to F_APP_INIT without FULL_DIAG...");

            // The F_APP_INIT attribute is written with no payload, and the acknowledgement is
            // awaited with a five-second timeout.
            var resetMessage = new ServicePortMessage(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_F_APP_INIT"), eServicePortOperation.Write);
            await gs01.ServicePort.WriteAndWaitForAckAsync(resetMessage, 3, true, TimeSpan.FromSeconds(5)).ConfigureAwait(false);
        }

        public static async Task<bool> SetFparAsync(this GS01Base gs01, common.Communication.Profisafe.DataFormat.FPar.eNumFParam param, ushort value)
        {
            // Reads the live F-Par and clones it so the change can be detected and the old value
            // logged.
            var current = await gs01.ReadFParAsync().ConfigureAwait(false);
            var currentBeforeChange = (ServicePortCommFParMsg)current.Clone();
            string oldvalue = "";
            
            // Only one parameter is changed per call; every other field keeps the value read from
            // the device.
            switch (param)
            {
                case eNumFParam.Destination:
                    oldvalue = currentBeforeChange.Destination.ToString();
                    current.Destination = value;
                    break;
                case eNumFParam.Source:
                    oldvalue = currentBeforeChange.Source.ToString();
                    current.Source = value;
                    break;
                case eNumFParam.WatchDog:
                    oldvalue = currentBeforeChange.WDtimeout.ToString();
                    current.WDtimeout = value;
                    break;
                case eNumFParam.IPar:
                    // IPar0 is a single byte, so values above 255 throw; for example 300 is
                    // rejected while 200 is written as byte 200.
                    if (value > byte.MaxValue)
                        throw new ArgumentException($"Ipar: {value} is not supported - Max is {byte.MaxValue}");
                    oldvalue = currentBeforeChange.IPar0.ToString();
                    current.IPar0 = (byte)value;
                    gs01.Log.LogDebug($"IPar is set to value: {value} - F-Pars: {current}");
                    break;
                default:
                    // Any eNumFParam outside the four handled cases throws before anything is
                    // written.
                    throw new ArgumentException($"Fpar: {param} is not supported");
            }

            // The operation is cleared before the comparison so the message is compared as plain
            // parameter data.
            current.Operation = eServicePortOperation.Unkown;
            // Writing only on a real change avoids a needless write and wait; the method returns
            // true when it wrote and false when the value already matched.
            if (!currentBeforeChange.Equals(current))
            {
                current.Operation = eServicePortOperation.Write;
                await gs01.ServicePort.WriteAndWaitForAckAsync(current).ConfigureAwait(false);
                // Waits three seconds after the acknowledged write before returning.
                await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                // The placeholders are numbered out of argument order; {3} is the device tag name
                // and {1} and {2} are the old and new values.
                gs01.Log.LogInfo("FPAR: {0} on DUT: {3} changed old value: {1}, New: {2} - Note that IPar requires a restart of the DUT to update", param, oldvalue, value, gs01.TagName);
                return true;
            }
            
            gs01.Log.LogDebug("FPAR: {0} on DUT: {3} Does not need to be changed old value: {1}, New: {2}", param, oldvalue, value, gs01.TagName);
            return false;
        }

        /// <summary>
        /// Will provision and then wait for ISA join to happen. Will issue a <see cref="GS01Base.ResetAsync(bool?, bool?)"/> after communication provision has been sent
        /// </summary>
        /// <param name="dut">device to test</param>
        /// <param name="p">the provision object containing networkId, joinKey and tagname to set</param>
        /// <param name="timeout">timeout for the ISA join to complete</param>
        /// <returns></returns>
        public static async Task ProvisionAndWaitForIsaJoinOkAsync(this GS01Base dut, ProvisioningObject p, TimeSpan? timeout = null)
        {
            try
            {
                // Debug logging and radio UART subscriptions are enabled for the communication
                // modules during provisioning, join and reset.
                await dut.EnableCommunicationLogLevelAsync(logLevel: eLogLevel.Debug,subscribeToRadioUartData:true).ConfigureAwait(false);
                await dut.ProvisionAsync(p).ConfigureAwait(false);
                // The reset is what makes the device start joining with the newly written
                // provisioning.
                await dut.ResetAsync(true).ConfigureAwait(false);
                await dut.WaitForJoinStatusOkAsync(timeout).ConfigureAwait(false);
            }
            finally
            {
                // The finally block restores log level None even if provisioning, reset or the
                // join wait throws.
                await dut.EnableCommunicationLogLevelAsync(logLevel: eLogLevel.None, subscribeToRadioUartData: true).ConfigureAwait(false);
            }
        }

        public static byte[] GetDefaultIsaJoinKey()
        {
            // The default join key is converted to bytes for comparison and provisioning when the
            // caller supplies none.
            return Default.IsaJoinKey.AsBytes();
        }

        public static byte[] GetDefaultNetworkId(eGatewayType gwType)
        {
            // The default subnet id depends on the gateway type and is byte-swapped before
            // conversion, so the byte order matches the device's network id field.
            return Default.IsaSubnetId(gwType).SwapEndian().AsBytes();
        }

        private static async Task ProvisionAndWaitForIsaContractOkAsync(this GS01Base dut, ProvisioningObject p)
        {
            // The join wait uses its default timeout since no timeout is passed.
            await dut.ProvisionAndWaitForIsaJoinOkAsync(p).ConfigureAwait(false);
            try
            {
                await dut.WaitForContractOkAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                var ok = await dut.ReadContractStatusAsync();
                if (ok) return;
                throw;
            }
        }

        public static async Task WaitForContractOkAsync(this GS01Base dut)
        {
            // A contract state already recorded on the device object is taken as final and no
            // service-port traffic is sent.
            if (dut.HasContracts)
            {
                dut.Log.LogDebug("Looks like we allready established that contracts are good. Trusting this information");
                return;
            }

            // The eight-minute token only bounds the polling loop; it is checked between attempts
            // and not passed into the calls.
            var timeout = TimeSpan.FromMinutes(8);
            var token = new CancellationTokenSource(timeout);
            ServicePortCommContractStatus lastReceivedContractStatus = null;
            // Polls until any contract status response arrives or eight minutes pass; a failed
            // attempt is logged and retried at once.
            while (!token.IsCancellationRequested && lastReceivedContractStatus == null)
            {
                try
                {
                    lastReceivedContractStatus = await dut.ServicePort.WriteAndWaitForResponseAsync(
                        new ServicePortCommContractStatus()).ConfigureAwait(false);
                    // A response showing publish OK ends the method at once; any other response
                    // stops polling and falls through to the subscription.
                    if (lastReceivedContractStatus.ContractPublishOk)
                        return;
                }
                catch (Exception e)
                {
                    dut.Log.LogWarning($"Got exception trying to read Contract status. ex: {e}. Will retry until timeout or receiving a contract status message response");
                }
            }

            dut.Log.LogDebug("Waiting up to {0} for contract...", timeout);
            // Subscribes to contract status and waits up to another eight minutes for a message
            // with publish OK, so the worst case is roughly sixteen minutes.
            var message = new ServicePortSubscribeMessage(ServicePortAttribute.CommContractStatus);
            await dut.ServicePort.WriteAndWaitForResponseAsync(message, timeout: timeout,
                condition: (ServicePortCommContractStatus response) => response.ContractPublishOk).ConfigureAwait(false);
        }

        public static async Task EnsureJoinAndContractStatusAsync(this GS01Base dut, ProvisioningObject p)
        {
            dut.Log.LogDebug($"EnsureJoinAndContractStatusAsync(Params : {p})");
            // Makes sure the device uses the requested gateway type; changed is true only when the
            // type actually had to be switched.
            var gwChanged = await dut.CheckGwTypeAndSetAsync(p.GwType).ConfigureAwait(false);

            var provisionLooksCorrect = await dut
                .ProvisionInfoLookCorrectAsync(p).ConfigureAwait(false);

            try
            {
                // A full reprovision is done only when the gateway type was switched or the stored
                // provisioning differs; otherwise join and contract are just awaited.
                if (gwChanged || !provisionLooksCorrect)
                    await dut.ProvisionAndWaitForIsaContractOkAsync(p).ConfigureAwait(false);
                else
                {
                    await dut.WaitForJoinStatusOkAsync().ConfigureAwait(false);
                    await dut.WaitForContractOkAsync().ConfigureAwait(false);
                }
                dut.Log.LogDebug("EnsureJoinStatus success - Last join status is {0}", dut.LastReceivedJoinStatus);
            }
            catch (TimeoutException)
            {
                dut.Log.LogWarning(
                    "Timed out waiting for join - wiping configuration parameters and reprovisioning unit...");
                await dut.ResetAllConfigurationParametersAsync(true, p.GwType).ConfigureAwait(false);
                await dut.ProvisionAndWaitForIsaContractOkAsync(p).ConfigureAwait(false);
            }

        }

        public static async Task<bool> ProvisionInfoLookCorrectAsync(this GS01Base dut, ProvisioningObject p)
        {
            // A gateway type mismatch returns false at once, without reading the provisioning.
            var gwType = await dut.GetGsapGatewayTypeAsync();
            if (gwType != p.GwType)
            {
                dut.Log.LogDebug($"{nameof(ProvisionInfoLookCorrectAsync)}({p}), {gwType} is not {p.GwType}: ");
                return false;
            }
            var provisionMsg = new ServicePortCommProvisionMsg()
            {
                Operation = eServicePortOperation.Read
            };

            var result = await dut.ServicePort.WriteAndWaitForResponseAsync(provisionMsg).ConfigureAwait(false);
            var received = result.ProvisionInfo;
            // Null fields in the provisioning object mean defaults: a null network id is compared
            // with the default for the gateway type, a null tag with the device's TagName, a null
            // join key with the default join key.
            var networkIdIsDifferent = p.NetworkId == null ? received.NetworkId.AsHexString() != GetDefaultNetworkId(p.GwType).AsHexString() : received.NetworkId.AsHexString() != p.NetworkId.AsHexString();
            var tagNameIsDifferent = p.TagName == null ? received.TagAsString != dut.TagName : received.TagAsString != p.TagName;
            var joinKeyIsDifferent = p.JoinKey == null ? received.JoinKeyAsHexString != GetDefaultIsaJoinKey().AsHexString() : received.JoinKeyAsHexString != p.JoinKey.AsHexString();
            // Non-short-circuit OR evaluates all three flags, so each is available for the debug
            // log.
            var isDifferent = networkIdIsDifferent | tagNameIsDifferent | joinKeyIsDifferent;
            dut.Log.LogDebug($"{nameof(ProvisionInfoLookCorrectAsync)}({p})-returns {!isDifferent}" +
                             $"\n\tbecause networkIdIsDifferent:{networkIdIsDifferent},tagNameIsDifferent:{tagNameIsDifferent},joinKeyIsDifferent:{joinKeyIsDifferent}");
            // True only when network id, tag and join key all match.
            return !isDifferent;
        }

        private static async Task<bool> ReadContractStatusAsync(this GS01Base dut, bool checkAll = false)
        {
            var content = new ServicePortCommContractStatus();
            // Sends a contract status request and waits up to ten seconds for the reply.
            var rxFrame = await dut.ServicePort.WriteAndWaitForResponseAsync(content, timeout: TimeSpan.FromSeconds(10));
            // A null reply is turned into an exception instead of a false result.
            if (rxFrame == null) throw new NullReferenceException("Response to comm contract status was null");
            // By default only the publish contract is checked; checkAll requires every contract to
            // be OK.
            return checkAll ? rxFrame.AllContractsOk : rxFrame.ContractPublishOk;
        }

        /// <summary>
        /// Sends the same gateway type request as GetGatewayTypeAsync but returns the GSAP enum
        /// used by provisioning and gateway type checks.
        /// </summary>
        public static async Task<eGsap.eGatewayType> GetGsapGatewayTypeAsync(this GS01Base dut)
        {
            var response = await dut.ServicePort
                .WriteAndWaitForResponseAsync(new ServicePortCommGatewayTypeMessage());
            return response.GsapGatewayType;
        }

        public static async Task<ServicePortCommGatewayTypeMessage.eGatewayType> GetGatewayTypeAsync(this GS01Base dut)
        {
            var response = await dut.ServicePort
                .WriteAndWaitForResponseAsync(new ServicePortCommGatewayTypeMessage());
            // Returns the message's own gateway type enum, not the GSAP one.
            return response.GatewayType;
        }


        /// <summary>
        /// Reads <see cref="ServicePortCommRxStatus"/> RX status
        /// </summary>
        /// <returns><see cref="ServicePortCommRxStatus"/> status of radio</returns>
        public static Task<ServicePortCommRxStatus> ReadRXstatus(this GS01Base dut)
        {
            // Polls the radio RX status with a one-second timeout.
            return dut.ServicePort.WriteAndWaitForResponseAsync(new ServicePortCommRxStatus(),
                4, timeout: TimeSpan.FromSeconds(1));
        }

        public static async Task SetPublishFactorAsync(this GS01Base dut, byte publishFactor)
        {
            //set publishFactor attribute to specified factor
            //read publish factor to ensure it is set
            //if publish factor is not as expected, throw exception

            var factorMsg = new ServicePortMessage(
                ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_PUBLISH_FACTOR"),
                eServicePortOperation.Write, new[] {publishFactor});

            // The write is followed by a separate attribute read, so success depends on what the
            // device reports, not on the write reply.
            await dut.ServicePort.WriteAndWaitForResponseAsync(factorMsg, 2);

            var response =
                await dut.ReadAttributeAsync(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG,
                    "ATTRID_COMM_PUBLISH_FACTOR"));

            // Only the first byte is compared; an empty reply yields 0, so for example setting 0
            // with empty data passes while setting 3 with empty data throws.
            if (response.Data.FirstOrDefault() != publishFactor)
                throw new ServicePortException(
                    $"Error setting publishfactor - tried to set it to {publishFactor}, but when reading back, it is {response.Data.AsHexVerbose()}");
        }

        public static async Task SetBlindspotAsync(this GS01Base dut, BlindspotSettings settings)
        {
            // The settings object is serialised with AsBytes and written to the blindspot
            // attribute.
            var blindspotMsg = new ServicePortMessage(
                ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_BLINDSPOT_SETTINGS"),
                eServicePortOperation.Write, settings.AsBytes());

            await dut.ServicePort.WriteAndWaitForResponseAsync(blindspotMsg, 2);

            var response =
                await dut.ReadAttributeAsync(ServicePortExtensions.Get(eModuleId.MODULE_ID_COMMUNICATION_CONFIG,
                    "ATTRID_COMM_BLINDSPOT_SETTINGS"));
            // The read-back bytes are parsed into a new BlindspotSettings and compared with the
            // requested settings; a mismatch throws.
            var actualSettings = new BlindspotSettings(response.Data);

            if (actualSettings != settings)
                throw new ServicePortException(
                    $"Error setting blindspot - tried to set it to {settings}, but when reading back, it is {actualSettings}");
        }

        public static async Task<ServicePortCommProvisionMsg> ProvisionAsync(this GS01Base dut, ProvisioningObject p)
        {
            // always do this to clean state if user forgot
            await dut.CheckGwTypeAndSetAsync(p.GwType).ConfigureAwait(false);
            // Null fields in the provisioning object go into the message as they are.
            var provisioningMsg = new ServicePortCommProvisionMsg()
            {
                Operation = eServicePortOperation.Write,
                NetworkId = p.NetworkId,
                JoinKey = p.JoinKey,
                DeviceTag = p.TagName
            };

            // Communication is reset to factory defaults before the provisioning write, so the new
            // values are written onto a cleared state.
            await dut.CommunicationFactoryDefaultAsync();
            
            return await dut.CommunicationWriteProvisionAsync(provisioningMsg);
        }

        public static async Task CommunicationFactoryDefaultAsync(this GS01Base dut, int retries = 1)
        {
            try
            {
                // Subscribes to factory-default notifications first so the publish that signals
                // completion can be received.
                await dut.ServicePort.WriteAndWaitForAckAsync(
                    new ServicePortSubscribeMessage(ServicePortAttribute.CommFactoryDefault));

                // Sends the factory default request and waits up to three seconds for a reply
                // whose operation is Publish.
                await dut.ServicePort.WriteAndWaitForResponseAsync<ServicePortCommFactoryDefaultMsg, ServicePortCommFactoryDefaultMsg>(
                    new ServicePortCommFactoryDefaultMsg(),
                    condition: (ServicePortCommFactoryDefaultMsg publishMsg) => publishMsg.Operation == eServicePortOperation.Publish,
                    conditionMsg: "waiting for Publish of FactDefault",
                    timeout: TimeSpan.FromSeconds(3));
            }
            catch (TimeoutException te)
            {
                dut.Log.LogWarning($"Factory default timeout: {te}. Could be https://tracker.example/browse/GS01-917");
                // With the default retries of 1 there are at most two attempts; a timeout on the
                // last attempt is rethrown.
                if (retries > 0)
                {
                    await dut.CommunicationFactoryDefaultAsync(retries - 1);
                    return;
                }
                throw;
            }
        }

        public static Task<ServicePortCommProvisionMsg> ProvisionAsync(this GS01Base dut, string tagAsString, uint8_t[] networkId, uint8_t[] joinKey, eGsap.eGatewayType gwType)
        {
            // The uint8_t arrays are converted element by element to byte arrays before building
            // the provisioning object.
            var p = new ProvisioningObject(tagAsString, networkId:networkId.Select(ui8 => (byte)ui8).ToArray(), joinKey: joinKey.Select(ui8 => (byte)ui8).ToArray(),gwType: gwType);
            return dut.ProvisionAsync(p);
        }

        public static Task<ServicePortCommProvisionMsg> ProvisionAsync(this GS01Base dut, string tagAsString, ushort networkId, uint8_t[] joinKey, eGatewayType gwType)
        {
            // The numeric network id is turned into bytes with reversed byte order.
            var p = new ProvisioningObject(tagName: tagAsString, networkId: networkId.AsBytes(reverseBytes:true).ToArray(),joinKey: joinKey.Select(ui8 => (byte)ui8).ToArray(),gwType);
            return dut.ProvisionAsync(p);
        }

        public static async Task ResetAllConfigurationParametersAsync(this GS01Base dut, bool forceReset = false, eGatewayType? gwType = null)
        {
            // Without an explicit gateway type a fixed default type is used for the final gateway
            // type step.
            var gatewayType = gwType ?? eGatewayType.YOKOGAWA;
            if (dut.FirmwareInfo != null)
            {
                // The EEPROM wipe runs only when firmware info is known and neither FirmwareInfo
                // nor the device's own firmware type reports SIL2.
                if (dut.FirmwareInfo.IsSIL2 == false 
                    && dut.FirmwareType != GS01Base.eFirmwareType.SIL2)
                {
                    // There is som bug with writing Comm Provision not overriding stored values.
                    // If using CLEAR ALL then we end up in a loop. Can be reproduced by
                    // 1. provision the ISA with a wrong network id
                    // 2. provision the ISA with the correct network id after overriding apps with CLEAR ALL
                    // => the unit will not join because the network id is only updated to the CORRECT value after a CommFactoryDefault
                    // Erase settings as temporary solution
                    for (var page = eEepromPages.Rev3CalibrationEnd; page <= eEepromPages.Rev3Configuration; page++)
                        await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortEepromMessage(page, 0, Enumerable.Repeat((uint8_t)0xFF, 32))).ConfigureAwait(false);
                }
            }
            // Waits two seconds before the gateway type step, whether or not the EEPROM was
            // erased.
            await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            // Always resets the gateway type; with forceReset it is written even if unchanged and
            // the device is reset.
            await dut.CheckGwTypeAndSetAsync(gatewayType, forceReset).ConfigureAwait(false);
        }

        private static async Task<bool> CheckGwTypeAndSetAsync(this GS01Base dut, eGatewayType gatewayType,
            bool forceReset = false)
        {
            var type = await GetGsapGatewayTypeAsync(dut);
            // Reports whether the type differed, independent of forceReset; a forced write of the
            // same type still returns false.
            var changed = !(type == gatewayType);
            if (forceReset || changed)
            {
                await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortCommGatewayTypeMessage(gatewayType)).ConfigureAwait(false);
                // Waits three seconds after the acknowledged gateway type write before any reset.
                await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                if (forceReset)
                {
                    await dut.ResetAsync(true).ConfigureAwait(false);
                }
            }
            return changed;
        }

        public static async Task EnableCommunicationLogLevelAsync(this GS01Base dut, eLogLevel logLevel, bool subscribeToRadioUartData = false)
        {
            // Both the communication and communication configuration modules get the same log
            // level, in that order.
            var commModules = new eModuleId[] {eModuleId.MODULE_ID_COMMUNICATION,eModuleId.MODULE_ID_COMMUNICATION_CONFIG};
            foreach (var moduleId in commModules)
            {
                await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortSetLogLevelMessage(moduleId,logLevel)).ConfigureAwait(false);

            }
            // Radio UART data here means modem receive and send, provisioning status and factory
            // default notifications.
            if (subscribeToRadioUartData)
            {
                var attrs = new ServicePortAttribute[]
                    {ServicePortAttribute.ModemRecv, ServicePortAttribute.ModemSent,ServicePortAttribute.CommProvisionStatus,ServicePortAttribute.CommFactoryDefault };
                // A subscribe message carrying false is always sent first for these attributes;
                // the plain subscribe follows only when the level is not None, so with None, as in
                // ProvisionAndWaitForIsaJoinOkAsync's cleanup, only the first message goes out.
                await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortSubscribeMessage(false, attrs)).ConfigureAwait(false);
                if (logLevel != eLogLevel.None)
                    await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortSubscribeMessage(attrs)).ConfigureAwait(false);
            }
        }
    }
}
