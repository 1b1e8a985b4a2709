/*
 * Works out whether a device on a service port is running a bootloader, rev 3 firmware or rev 2
 * firmware, and uses that to flash new firmware. GetStateAsync clears the three state properties,
 * then tries the bootloader probe, the rev 3 version message and the rev 2 prompt in that order,
 * stopping once one of them sets AppState. FlashFirmwareAsync clears AppState and calls
 * EnterBootloaderAsync, which detects the state if needed, resets the device into its bootloader
 * and probes again. It then downloads the firmware with progress forwarded to the caller and waits
 * for the device to reboot. All calls on one instance read and overwrite the same three
 * properties, so overlapping calls would clobber each other's results.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using common.Bootloader;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;

namespace common
{
    /// <summary>
    ///     Contains all of the logic around detecting firmware, version, flashing firmware.
    ///     Typically used before creating a Gs01 instance.
    /// </summary>
    public class Gs01BootloaderHelper : IGs01BootloaderHelper
    {
        private readonly Logger _logger = new Logger("GS01Boot");

        /// <summary>
        /// Unknown means no probe has matched yet; each probe method sets it when it recognises the
        /// device.
        /// </summary>
        public eApplicationState AppState { get; private set; }
        /// <summary>
        /// Set by the rev 3 probe from the version reply, or by the rev 2 probe; null until one of
        /// them succeeds.
        /// </summary>
        public FirmwareInfo Firmware { get; private set; }
        /// <summary>
        /// Set by the bootloader probe, or by the rev 3 probe when the firmware reports a
        /// bootloader name.
        /// </summary>
        public IBootloader Bootloader { get; private set; }

        public Task GetStateAsync(GS01Base gs01, int retries = 2)
        {
            return GetStateAsync(gs01.ServicePort, retries);
        }
        /// <summary>
        /// The retries value counts extra attempts after the first. With the default of 2: a
        /// failure waits 2 s and retries with 1, a second failure waits 30 s and retries with 0,
        /// and a third failure is rethrown.
        /// </summary>
        public async Task GetStateAsync(IServicePort servicePort, int retries = 2)
        {
            try
            {
                _logger.LogDebug($"{nameof(GetStateAsync)}...");
                // Clearing first stops a result left over from an earlier call from standing in
                // for a probe that now fails.
                AppState = eApplicationState.Unknown;
                Firmware = null;
                Bootloader = null;

                // open the port
                servicePort.SerialMode = eSerialMode.Anything;
                if (!servicePort.IsConnected)
                {
                    servicePort.Connect();
                }

                // in boot loader?
                await CheckIfRunningBootloaderAsync(servicePort);
                if (AppState == eApplicationState.Unknown)
                {
                    // in R3 app?
                    await CheckIfRunningRev3Async(servicePort);
                }
                if (AppState == eApplicationState.Unknown)
                {
                    // in R2 app?
                    await CheckIfRunningRev2Async(servicePort);
                }

                if (AppState == eApplicationState.Unknown)
                {
                    var msg = "Device did not respond - do not know what the state of the device is.";
                    _logger.LogWarning(msg);
                    // The exception is caught just below, so a silent device is retried the same
                    // way as a transport failure.
                    throw new ServicePortException(msg);
                }

                _logger.LogInfo($"GS01 is in state {this}");
            }
            catch (Exception)
            {
                if (retries == 0)
                {
                    throw;
                }

                var waitTime = TimeSpan.FromSeconds(retries > 1 ? 2 : 30);
                _logger.LogWarning(
                    $"{nameof(GetStateAsync)} failed - wait for {waitTime.TotalSeconds} seconds and retrying {retries} more times");
                await Task.Delay(waitTime);
                // Recurses with one fewer retry, so the delays and the final rethrow follow the
                // sequence described at the method.
                await GetStateAsync(servicePort, retries-1);
            }            
            
        }

        private async Task<IBootloader> EnterBootloaderAsync(IServicePort servicePort, int retries = 2)
        {
            try
            {
                // The nested GetStateAsync call has its own retries, so each attempt here can make
                // up to three detection attempts.
                if (AppState == eApplicationState.Unknown)
                {
                    await GetStateAsync(servicePort, 2);
                }

                _logger.LogDebug($"{nameof(EnterBootloaderAsync)} - state is {this}");

                if (AppState != eApplicationState.Bootloader)
                {
                    // Firmware reporting major version 2 gets the textual reset command. Any other
                    // firmware, or a null Firmware, gets a port reset instead.
                    if (Firmware?.VersionNumber.Major == 2)
                    {
                        // do the special dance
                        await ResetFromRev2FirmwareAsync(servicePort);
                    }
                    else
                    {
                        servicePort.SerialMode = eSerialMode.WaitForReset;
                        await servicePort.ResetAsync();
                    }

                    // Either of the above should have put us in the bootloader now
                    await CheckIfRunningBootloaderAsync(servicePort);
                }

                // Fails when no probe has identified a bootloader. The catch below retries that
                // like any other error.
                if (Bootloader == null)
                {
                    var msg =
                        $"Device responded - but we do not know which bootloader is running. State is {this}!";
                    _logger.LogWarning(msg);
                    throw new ServicePortException(msg);
                }

                return Bootloader;
            }
            catch (Exception)
            {
                if (retries == 0)
                {
                    throw;
                }
                var waitTime = TimeSpan.FromSeconds(retries > 1 ? 2 : 30);
                _logger.LogWarning(
                    $"{nameof(EnterBootloaderAsync)} failed - wait for {waitTime.TotalSeconds} seconds and retrying {retries} more times");
                await Task.Delay(waitTime);
                // Returns the result of the retried attempt; a failure on the last attempt is
                // rethrown by the catch.
                return await EnterBootloaderAsync(servicePort, retries - 1);
            }
        }

        private async Task ResetFromRev2FirmwareAsync(IServicePort servicePort)
        {
            try
            {
                // This 2-second token only bounds the task that writes the command. The wait for
                // the reset event has its own 2-second token.
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await servicePort.WaitForResetEventAsync(() => Task.Run(() => servicePort.Write("fwd\r\n"),
                        cts.Token), TimeSpan.FromSeconds(2).AsCancellationToken());
            }
            catch (TimeoutException)
            {
                _logger.LogDebug($"Timed out waiting for reset - this is not unusual because reset detection depends on a 'R' at the 'right' time - checking if we are allready in bootloader");
                await CheckIfRunningBootloaderAsync(servicePort);
                if(AppState == eApplicationState.Bootloader)
                {
                    _logger.LogDebug($"Successfully reset from Rev2 FW => Bootloader, state is now {this}");
                    return;
                }
                throw new ServicePortException( "Failed to enter bootloader on device that was running GS01 v2 firmware");
            }
        }

        /// <summary>
        /// With the default retry of 1, the prompt is tried at most twice, each attempt with a
        /// fresh 2-second window.
        /// </summary>
        private async Task CheckIfRunningRev2Async(IServicePort servicePort, int retry = 1)
        {
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            try
            {
                await servicePort.ReadStringAsync(
                        () =>
                        {
                            servicePort.Write("\r\n");
                        },
                        cts.Token, txt => txt.Contains("WGD>"), "response that contains Rev2 command prompt");

                AppState = eApplicationState.Running;
                Firmware = FirmwareInfo.Rev2Firmware("");
            }
            catch (TimeoutException)
            {
                if (retry > 0)
                {
                    // wi data bus could be blocked!!
                    _logger.LogDebug($"Device did not respond to \\r\\n either, retry one more time");
                    // A failure on this last attempt is only logged, so GetStateAsync then sees
                    // Unknown and throws.
                    await CheckIfRunningRev2Async(servicePort, retry-1);
                }
                else
                {
                    _logger.LogDebug($"Device did not respond to \\r\\n either");
                }
            }
        }

        private async Task CheckIfRunningRev3Async(IServicePort servicePort)
        {
            try
            {
                // Only a TimeoutException means the device is not running rev 3 firmware. Any
                // other exception propagates into GetStateAsync's retry handling.
                var versionMsg =
                    await
                        servicePort.WriteAndWaitForResponseAsync(new ServicePortVersionMessage());
                Firmware = versionMsg.FirmwareInfo;
                var bootloaderName = Firmware.BootLoader;
                // Reporting a bootloader name is optional. Without it, Bootloader stays null while
                // AppState becomes Running.
                if(bootloaderName != null)
                {
                    Bootloader = BootloaderFactory.GetBootloader(bootloaderName);
                    Bootloader.SetServicePort(servicePort);
                }
                AppState = eApplicationState.Running;
            }
            catch (TimeoutException)
            {
                _logger.LogDebug($"Device did not respond to a rev 3 version message request...");
            }
        }

        private async Task CheckIfRunningBootloaderAsync(IServicePort servicePort)
        {
            try
            {
                // Reads off any data already waiting, so the text read next starts with the reply
                // to "?".
                servicePort.ReadExistingSerialData();
                // Waits up to 2 seconds for text containing a newline, and uses the whole text as
                // the signature.
                var bootloaderSignature = await servicePort.ReadStringAsync(() => servicePort.Write("?"), TimeSpan.FromSeconds(2).AsCancellationToken(), txt => txt.Contains("\n"));

                // An unrecognised reply only logs a warning and leaves AppState Unknown, so the
                // firmware probes still run.
                if (BootloaderFactory.ContainsBootloaderSignature(bootloaderSignature))
                {
                    Bootloader = BootloaderFactory.GetBootloader(bootloaderSignature);
                    this.Bootloader.SetServicePort(servicePort);
                    AppState = eApplicationState.Bootloader;
                    return;
                }
                _logger.LogWarning($"Device responded {bootloaderSignature} on '?' - this did not match a known bootloader....");
            }
            catch (TimeoutException)
            {
                _logger.LogDebug($"Device did not respond to '?'...");
            }
            
        }

        public override string ToString()
        {
            // Used in log messages. Missing firmware or bootloader prints as "Unknown".
            return $"{nameof(AppState)}: {AppState}, {nameof(Firmware)}: {Firmware?.ToString()??"Unknown"}, {nameof(Bootloader)}: {Bootloader?.GetType().Name??"Unknown"}";
        }
        

        /// <summary>
        ///     Use to flash a GS01, this code will detect the current version, and attempt to reset the controller or put it
        ///     into 'bootloader' mode before attempting a flash.
        ///     If unsuccessful it will throw an exception (either <see cref="FlashException" /> or
        ///     <see cref="ServicePortException" />)
        /// </summary>
        /// <param name="gs01">The GS01 to flash</param>
        /// <param name="firmwareInfo">The firmware to flash with</param>
        /// <param name="progressHandler"></param>
        /// <returns></returns>
        public async Task FlashFirmwareAsync(GS01Base gs01, FirmwareInfo firmwareInfo,
            Action<FirmwareDownloadEventArgs> progressHandler = null, bool failOnSensorError = true)
        {
            // Forcing Unknown makes EnterBootloaderAsync detect the state afresh instead of
            // reusing an earlier result.
            AppState = eApplicationState.Unknown;
            // Enter bootloader - this method will retry 2 times
            var bootloader = await EnterBootloaderAsync(gs01.ServicePort);
            _logger.LogDebug($"GS01 now in state {this} - continuing to downloading firmware");

            // Flash
            await DownloadFirmwareAsync(gs01.ServicePort, bootloader, firmwareInfo, progressHandler);

            // Wait for a reboot
            await gs01.WaitForRebootAsync(()=>Task.FromResult(true),TimeSpan.FromSeconds(60), true, failOnSensorError);

        }

        private async Task DownloadFirmwareAsync(IServicePort servicePort, IBootloader bootLoader, FirmwareInfo firmwareInfo,
            Action<FirmwareDownloadEventArgs> progressHandler = null)
        {
            // The handler is kept in a local so that the same delegate instance can be removed in
            // the finally block.
            EventHandler<FirmwareDownloadEventArgs> bootLoaderOnFirmwareDownloadChanged =
                (o, e) => progressHandler?.Invoke(e);
            try
            {
                bootLoader.FirmwareDownloadChanged += bootLoaderOnFirmwareDownloadChanged;

                // A WrongBootloaderException is retried exactly once, with the same bootloader
                // object. A second one, or any other exception, propagates to the caller.
                var retry = false;
                try
                {
                    await bootLoader.DownloadFirmwareAsync(servicePort, firmwareInfo).ConfigureAwait(false);
                }
                catch (WrongBootloaderException)
                {
                    _logger.LogInfo("Bootloader changed - retrying");
                    retry = true;
                }
                if (retry)
                {
                    await bootLoader.DownloadFirmwareAsync(servicePort, firmwareInfo).ConfigureAwait(false);
                }
            }
            finally
            {
                // Unsubscribing even on failure stops the caller's progress handler from staying
                // attached to the bootloader object.
                bootLoader.FirmwareDownloadChanged -= bootLoaderOnFirmwareDownloadChanged;
            }
        }

    }
}
