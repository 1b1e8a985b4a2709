/*
 * Contract for flashing firmware to a GS01 with optional progress callbacks, and for querying its
 * application state over a service port with retries.
 */
using System;
using System.Threading.Tasks;
using common.Bootloader;
using common.ServicePort;
using common.Utilities;

namespace common
{
    public interface IGs01BootloaderHelper
    {
        Task FlashFirmwareAsync(GS01Base gs01, FirmwareInfo firmwareInfo,
            Action<FirmwareDownloadEventArgs> progressHandler = null, bool failOnSensorError = true);
        eApplicationState AppState { get; }
        Task GetStateAsync(IServicePort servicePort, int retries = 2);
    }
}
