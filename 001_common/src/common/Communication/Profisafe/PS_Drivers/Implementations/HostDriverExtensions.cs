using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using common.Communication.DataFormat;
using common.Communication.Gateway;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Interfaces;
using common.Communication.Profisafe.Message;
using common.Properties;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;

// ReSharper disable once CheckNamespace
namespace common.Communication.Profisafe.PS_Drivers.Implementations
{
    /// <summary>
    /// Extension helpers that bring a PROFIsafe host driver up against a GS01 device and wait for
    /// driver states or process values.
    /// </summary>
    public static class HostDriverExtensions
    {
        /// <summary>
        /// True only when the Running flag is set and no flag from eDriverState.Errors is set;
        /// other non-error flags may also be set.
        /// </summary>
        public static bool ProfisafeOk(this IHostDriver driver)
        {
            return driver.State.HasFlag(eDriverState.Running) &&
                   !driver.State.HasAnyFlagSet(eDriverState.Errors);
        }

        /// <summary>
        /// Two modes. If max is NaN, the value must equal pv.Value within epsilon. Otherwise it
        /// must lie in the inclusive range pv.Value..max and epsilon is ignored; with pv.Value 5
        /// and max 7, the values 5, 6.3 and 7 all match. In both modes the quality must equal pv's
        /// quality. The method never returns false; it returns true once a matching PV arrives.
        /// </summary>
        public static async Task<bool> WaitForSpecificValueAsync(this IHostDriver driver, Communication.DataFormat.PV.PvGeneric pv,
            CancellationToken token, float epsilon = float.Epsilon, float max = float.NaN)
        {
            Func<Communication.DataFormat.PV.PvGeneric, bool> predicate;
            string waitingFor;

            // float.IsNaN is required because NaN never compares equal to itself, so max ==
            // float.NaN would always be false.
            if (float.IsNaN(max))
            {
                // we have only Value=X. Epsilon may be provided (default:Float.Epsilon)
                predicate = receivedPv => Equals(receivedPv.Status.Quality, pv.Status.Quality) &&
                                          receivedPv.Value.IsNearlyEqual(pv.Value, epsilon);

                waitingFor = $"{pv}+-{epsilon:E1}. Waiting for next pv...";
            }
            else
            {
                // we have range Value={X}..{X+Variance}. Epsilon is not used
                predicate = receivedPv => Equals(receivedPv.Status.Quality, pv.Status.Quality) &&
                                          (receivedPv.Value >= pv.Value) && (receivedPv.Value <= max);

                waitingFor = $"{pv}..{max}. Waiting for next pv...";
            }

            await driver.WaitForPvUpdateAsync(token, predicate, waitingFor).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// With strict, every flag in driverState must be set; otherwise one of them is enough.
        /// Like the PV overload, this never returns false.
        /// </summary>
        public static async Task<bool> WaitForSpecificValueAsync(this IHostDriver driver, eDriverState driverState,
            CancellationToken token, bool strict = false)
        {
            Func<eDriverState, bool> predicate = state =>
                strict ? state.HasFlagSet(driverState) : state.HasAnyFlagSet(driverState);

            // If the current state already matches, return at once without waiting for a state
            // update.
            if (predicate(driver.State))
            {
                return true;
            }

            await driver
                .WaitForStateAsync(token, predicate,
                    strict ? $"HasFlag({driverState})" : $"HasAnyFlagSet({driverState})").ConfigureAwait(false);

            return true;
        }

        private static readonly Logger Logger = new Logger(nameof(HostDriverExtensions));

        /// <summary>
        /// Steps run in order: I-Par, join, contract and sensor checks; F-App reset unless the
        /// firmware is SIL2; channel connect; F-Par read; driver creation; wait for a safe, correct
        /// PV; port subscription. ct may be null; token then falls back to a 15-minute timeout.
        /// </summary>
        public static async Task<IHostDriver> CreateProfiDriverAndWaitForOkAsync(this GS01Base dut,
            Gateway.IGateway gw,
            IPar.eConfig config = IPar.eConfig.Methane, CancellationToken? ct = default,
            bool ensurecorrectPv = true, bool forceResetOnIparChange = false)
        {
            if (gw.GwType == GSAP.eGsap.eGatewayType.NIVIS)
            {
                throw new ArgumentException("PROFIsafe is no longer supported with the Nivis GW");
            }

            CancellationToken token = ct ?? new CancellationTokenSource(TimeSpan.FromMinutes(15)).Token;
            // ct is passed along as given, possibly null. Only the concentrator write inside uses
            // it; every other wait there uses token.
            IDevice dev = await EnsureJoinContractConcentratorAndSensorOkAsync(dut, gw, config, ct, forceResetOnIparChange, token);

            if (dut.FirmwareType != GS01Base.eFirmwareType.SIL2)
            {
                await dut.ResetFAppAsync();
            }

            IPsChannel channel = new ProtocolTranslator.ProtocolTranslatorPublishSubscribe();
            await channel.ConnectAsync(gw, dev, token).ConfigureAwait(false);

            // The host driver is built from the F-Par read back from the DUT, so both sides use
            // the same parameters.
            DataFormat.FPar fPar = (await dut.ReadFParAsync().ConfigureAwait(false)).FParam;
            HostDriver      driver = new HostDriver(fPar, channel);

            await driver.WaitForProfiSafeOkAsync(ensurecorrectPv, token);

            // we must set port to subscribe to all sensOut attributes and wait for aknowledge
            await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortSubscribeMessage(dut.GetAllSensorAttributes()));
            return driver;
        }


        /// <summary>
        /// 	Process Safety Host Driver class internal method used to ensure the attribute for publish size contains what is expected
        /// </summary>
        /// <param name="dut">	gs01 reference </param>
        /// <param name="gw">		The gateway</param>
        /// <returns>	A Task. </returns>
        private static async Task<IDevice> EnsureJoinContractConcentratorAndSensorOkAsync(GS01Base dut, Gateway.IGateway gw,
            IPar.eConfig config, CancellationToken? ct,
            bool forceResetOnIparChange, CancellationToken token)
        {
            Logger.LogDebug($"*** {nameof(EnsureJoinContractConcentratorAndSensorOkAsync)} starting...");
            ServicePort.communication.ProvisioningObject po = new ServicePort.communication.ProvisioningObject(dut.TagName, gw.GwType);
            // The device is reset after an I-Par change unless its firmware is SIL2FullDiag, or
            // whenever a reset is forced.
            var resetOnIparChange = forceResetOnIparChange || (dut.FirmwareType != GS01Base.eFirmwareType.SIL2FullDiag);

            // disable Port subscription to ensure to flush the states (but respond to messages first)
            await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortSubscribeMessage(false));
            await dut.EnableCommunicationLogLevelAsync(eLogLevel.Debug).ConfigureAwait(false);
            // The I-Par is applied, possibly with a reset, before join and contract are checked,
            // so those checks see the device after any reset.
            await SetAndApplyIParAsync(dut, config, resetOnIparChange).ConfigureAwait(false);

            if (!gw.IsConnected)
            {
                gw.DeviceListUpdatePeriod = null; // will be subscribed while using the driver
                await gw.ConnectAsync(token).ConfigureAwait(false);
            }

            IDevice dev = await gw.GetDeviceAsync(dut.TagName);
            Logger.LogDebug($"*** {nameof(EnsureJoinContractConcentratorAndSensorOkAsync)} - {nameof(Gs01CommExtensionMethods.EnsureJoinAndContractStatusAsync)}");
            await dut.EnsureJoinAndContractStatusAsync(po).ConfigureAwait(false);

            // The publish-structure read ends after two minutes or when the outer token is
            // cancelled, whichever comes first.
            CancellationToken publishToken = CancellationTokenSource.CreateLinkedTokenSource(
                    token,
                    TimeSpan.FromMinutes(2).AsCancellationToken())
                    .Token;

            // ensure that our DUT is publishing what we expect, hopefully we discover within 2 minutes
            Logger.LogDebug($"*** {nameof(EnsureJoinContractConcentratorAndSensorOkAsync)} - Verify that DUT will publish safety data"); 
            var pub = await gw.ReadPublishStructureAsync(dev, publishToken);
            // Only when no published item is a safety item is the default structure for the
            // configured data format written to the concentrator.
            if (!pub.Any(objAttrSize => objAttrSize.IsSafety))
            {
                Logger.LogInfo("Current publish structure does not contain safety packet - writing concentrator");
                PublishPacketStructure config2Write = PublishPacketStructure.Default(IPar.GetDataFormat(config));
                var pubResponse = await gw.WriteAttributeToDeviceAsync(dev, (ushort)eIsaZalleNoObjectIds.Concentrator, (ushort)eConcentratorAttr.ObjectAttributeIndexAndSize,
                                          config2Write.AsBytes(), ct).ConfigureAwait(false);
                if ((GSAP.eGsap.eResponseStatusCode)pubResponse.Status != GSAP.eGsap.eResponseStatusCode.SUCCESS)
                {
                    throw new CommunicationException(
                        $"Failed to write to Concentrator.ObjectAttributeIndexAndSize! Response was {pubResponse}");
                }

                // The device must receive a new contract 
                // - since Publish structure is in contract this will happen before next update
                // but a new contract must be active to ensure that no messages are rejected
                // it could in really rare cases happen that the new contract arrives before the update-warning is received.
                // we will therefore wait one minute and ensure that the contract is recenct
                await Task.Delay(TimeSpan.FromMinutes(1), token);

                // lets make sure our contact is OK the second time...
                // we have to let warnings be made, before we actually check as we cannot guarantee ordering in messages.
                // We expect that the device does nothing initially, but check that the device will react when new contract is set
                // if nothing happens within a minute we'll throw an exception and let higher layer handle the issue...
                await dut.WaitForContractOkAsync();

                // The second read gets a fresh limit of one minute, again linked to the outer
                // token.
                publishToken = CancellationTokenSource.CreateLinkedTokenSource(token, TimeSpan.FromMinutes(1).AsCancellationToken())
                                               .Token;
                var pub2 = await gw.ReadPublishStructureAsync(dev, publishToken);
                if (!pub2.Any(objAttrSize => objAttrSize.IsSafety))
                {
                    throw new CommunicationException("Failed to enable safe data...");
                }

            }
            
            Logger.LogDebug("*** Device is joined, has contract and should publish at least one safety attribute - proceeding to make sure sensor is OK");

            //2018-04-27, #116 - ForceSensorOn has been set via PublishStartup to ensure that 
            //                   it wont restart by any subsequent updates - yet we still need to 
            //                   ensure that sensor comms are OK and diag status is NULL
            await dut.ForceSensorOnAsync(2, null, dut.GetAllSensorAttributes()).ConfigureAwait(false);

            // Wait until a measurement reports DIAG_STATUS NULL, so the sensor is known to run
            // without a diagnostic before the driver starts.
            await dut.WaitForNextMeasureAsync(output => output.DiagStatus == eWciDiag.WCI_DIAG_NULL, "DIAG_STATUS==NULL");

            // as the device will only receive publish commands during this session, we must stop subscribing to avoid
            // 00044596 message from gw when cached gw are off from the actuals
            await dut.ServicePort.WriteAndWaitForAckAsync(new ServicePortSubscribeMessage(false));
            await dut.EnableCommunicationLogLevelAsync(eLogLevel.Debug).ConfigureAwait(false);
            Logger.LogDebug($"*** {nameof(EnsureJoinContractConcentratorAndSensorOkAsync)} completed - everything seems to be in order...");
            return dev;
        }



        /// <summary>
        ///     Waits for profi safe ok.
        /// </summary>
        /// <param name="driver">The driver.</param>
        /// <returns>A Task.</returns>
        public static async Task WaitForProfiSafeOkAsync(this IHostDriver driver, bool ensurecorrectPv, CancellationToken token)
        {
            // ProfisafeOk accepts Running together with other non-error flags, but the wait below
            // requires the state to be exactly Running.
            if (!driver.ProfisafeOk())
            {
                await driver.WaitForStateAsync(token, state => state == eDriverState.Running,
                    "State is Running");
            }

            if (ensurecorrectPv)
            {
                // The value must be close to zero with good status; the test expects no gas at
                // this point.
                var predicate = new Func<Communication.DataFormat.PV.PvGeneric, bool>(pv => pv.Status.IsGood &&
                                                                              pv.Value.IsNearlyEqual(0));
                var waitingFor = "PV.Status is GOOD and Value~0%LEL";
                await driver.WaitForPvUpdateAsync(token, predicate, waitingFor);
            }
        }

        /// <summary>
        /// Returns an empty string on success, otherwise text naming every mismatch found. Host and
        /// DUT must both already use iparConfig for the early return.
        /// </summary>
        public static async Task<string> CheckIparAndSetAsync(this IHostDriver pshost, GS01Base dut, IPar.eConfig iparConfig)
        {
            if (iparConfig == pshost.Fpar.IPar0.Config && (iparConfig == dut.FPar.IPar0.Config))
            {
                return "";
            }
            string message = "";

            // This result only selects the log text below.
            bool integerFlagChanged = pshost.Fpar.IPar0.IsIntegerFlag() != IPar.HasIntegerFlag(iparConfig);
            Logger.LogInfo($"Changing I-Par. DUT: {(IPar.eConfig)dut.FPar.IPar0.Value} and PS Host:{(IPar.eConfig)pshost.Fpar.IPar0.Value} is changed to {iparConfig}");
            // The host's F-Par is changed locally before the DUT is written, so the CRC comparison
            // below sees both new values.
            pshost.Fpar.FParSet(DataFormat.FPar.eNumFParam.IPar, (byte)iparConfig, false, false);

            // The DUT is reset and its F-Par read again only when the write reports a change.
            bool changed = await dut.SetFparAsync(DataFormat.FPar.eNumFParam.IPar, (byte)iparConfig);
            if (changed)
            {
                Logger.LogInfo(integerFlagChanged ? "I-Par Integer flag har changed. Will reset" : "Changing I-Par is changed. Will reset");
                await dut.ResetAsync(true).ConfigureAwait(false);
                ServicePortCommFParMsg dutFparDouble = await dut.ReadFParAsync().ConfigureAwait(false);
                Logger.LogInfo($"F-Pars are updated: F-Par on DUT:{dut.FPar}, while message is: {dutFparDouble}");
            }

            // All three checks run and their messages are joined, so one result can report several
            // mismatches.
            message += pshost.Fpar.IPar0.Config != iparConfig ? $"PSHost iparConfig not set. DUT: {dut.FPar} PS_HOST:{pshost.Fpar}" : "";
            message += (dut.FPar.IPar0.Config != iparConfig) ? $"DUT iparConfig not set. DUT: {dut.FPar} PS_HOST:{pshost.Fpar}" : "";
            // Host and DUT must end with the same F-Par CRC; any difference is reported before any
            // wait starts.
            message += (dut.FPar.FParCrc != pshost.Fpar.FParCrc) ? $"F-Par CRCs are not equal. DUT: {dut.FPar} PS_HOST:{pshost.Fpar}" : "";
            if (message != "")
            {
                return message;
            }

            // One 10-minute timeout covers both waits below together, not each wait separately.
            CancellationTokenSource tokenSrc = new CancellationTokenSource(TimeSpan.FromMinutes(10));
            Logger.LogDebug("Make sure that FV is set first to assure that this step is not bypassed - Will now wait for Failsafe value");
            // Wait for the fail-safe value (Bad quality) first. The wait for a good value comes
            // after it, so this step cannot be skipped.
            await pshost.WaitForSpecificValueAsync(new Communication.DataFormat.PV.PvGeneric(Isa100StatusByte.eQuality.Bad, float.NaN), tokenSrc.Token).ConfigureAwait(false);

            await dut.ForceSensorOnAsync(2, null, dut.GetAllSensorAttributes());

            // After the sensor is forced on, the PV must come back Good with value 0.
            await pshost.WaitForSpecificValueAsync(new Communication.DataFormat.PV.PvGeneric(Isa100StatusByte.eQuality.Good, 0), tokenSrc.Token).ConfigureAwait(false);

            return "";
        }

        /// <summary>
        /// Either a full reset, when the I-Par changed and a reset is allowed, or an F-App reset
        /// otherwise; the F-application restarts in both cases.
        /// </summary>
        private static async Task SetAndApplyIParAsync(GS01Base dut, IPar.eConfig config, bool reset)
        {
            await dut.ReadFParAsync().ConfigureAwait(false);
            bool changed = await dut.SetFparAsync(DataFormat.FPar.eNumFParam.IPar, (byte)config);

            ServicePortCommFParMsg fPar = await dut.ReadFParAsync().ConfigureAwait(false);
            // Read-back check: the value written must be the value the device now holds, or an
            // exception is thrown.
            var actualConfig = (IPar.eConfig)((DataFormat.FPar)fPar.FParam).IPar0.Value;
            if (actualConfig != config)
            {
                throw new CommunicationException($"The Ipar is not set to device as expected. Exp: {config}. Actual: {actualConfig}");
            }

            if (changed & reset)
            {
                Logger.LogWarning("DUT will intentionally be reset because of changes in the I-Parameters.");
                await dut.ResetAsync(true).ConfigureAwait(false);
            }
            else
            {
                await dut.ResetFAppAsync();
            }
        }
    }
}
