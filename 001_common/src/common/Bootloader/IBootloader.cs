namespace common.Bootloader
{
    using Communication;
    using common.ServicePort;
    using common.Utilities;
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Implementations report changes through PropertyChanged and expose IsDisposed so callers can
    /// check disposal before using the instance.
    /// </summary>
    public interface IBootloader : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised when the bootloader is connected and ready to download
        /// </summary>
        event EventHandler<EventArgs> BootloaderReady;

        /// <summary>
        /// Raised when download is completed
        /// </summary>
        event EventHandler<FirmwareDownloadEventArgs> FirmwareDownloadChanged;

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        string Version
        {
            get;
        }

        /// <summary>
        /// Starts the download of the firmware.
        /// </summary>
        /// <param name="servicePort"></param>
        /// <param name="firmwareInfo"></param>
        /// <returns></returns>
        Task DownloadFirmwareAsync(IServicePort servicePort, FirmwareInfo firmwareInfo);

        eBootLoaderState BootLoaderState
        {
            get;
        }

        [Obsolete("Going away")]
        IServicePort ServicePort
        {
            get;
        }

        /// <summary>
        /// The two-argument DownloadFirmwareAsync receives the port directly; the ServicePort
        /// getter, the one-argument overload and ApplicationStarted are marked obsolete, so new
        /// code should not rely on them.
        /// </summary>
        void SetServicePort(IServicePort servicePort);

        /// <summary>
        /// Downloads the firmware.
        /// </summary>
        /// <param name="firmwareInfo">The firmware version info.</param>
        /// <returns></returns>
        [Obsolete("Going away")]
        Task DownloadFirmwareAsync(FirmwareInfo firmwareInfo);

        [Obsolete("Going away")]
        void ApplicationStarted();

        bool IsDisposed
        {
            get;
        }
    }
}
