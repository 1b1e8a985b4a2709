/*
 * Flashes firmware images onto GS01 devices, either one device at a time or several selected
 * devices in parallel. In single-device mode, connecting and flashing go through the base class's
 * GS01, and progress is shown through BusyText and BusyProgress. In multi-device mode, Devices
 * holds one DeviceViewModel per known COM port. UpdateDeviceList rebuilds it on the UI thread
 * whenever the port list changes, and each row reports its own status and progress. The command
 * properties build a new command on every read, so raising PropertyChanged for a command makes
 * bindings fetch a fresh one and recheck CanExecute. When a port appears in single mode, the view
 * model can connect to it automatically and then flash it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using common.Bootloader;
using common.Properties;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;
using common.wpf.Commands;
using common.wpf.WpfUtils;

namespace common.wpf.ViewModels
{
    public class FirmwareDownloaderViewModel : Gs01ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private FirmwareInfo _selectedFirmwareImage;
        private string _busyText;
        private double _busyProgress;
        private bool _autoFlashWhenComPortConnects;
        private bool _autoConnectWhenComPortAdded;
        private bool _multiDeviceMode;
        private bool _isConnected;

        public FirmwareDownloaderViewModel(IGs01Creator creator = null, IDialogService dialogService = null) 
            : base(null, creator)
        {
            _dialogService = dialogService ?? GetService<IDialogService>();
            Devices = new ObservableUICollection<DeviceViewModel>();
            // The handler is attached before UpdateDeviceList, so devices added by the first
            // update are already hooked for PropertyChanged.
            Devices.CollectionChanged += Devices_CollectionChanged;
            UpdateDeviceList();
        }


        /// <summary>
        /// Any non-empty BusyText counts as busy. The BusyText setter raises IsBusy as well, so the
        /// two never drift apart.
        /// </summary>
        public bool IsBusy => !String.IsNullOrEmpty(_busyText);
        public string BusyText
        {
            get { return _busyText; }
            set
            {
                _busyText = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public double BusyProgress
        {
            get { return _busyProgress; }
            set
            {
                _busyProgress = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// In multi-device mode, connection state is the _isConnected flag kept by ConnectAsync,
        /// not the state of the single base GS01.
        /// </summary>
        public override bool IsConnected => MultiDeviceMode ? _isConnected : base.IsConnected;

        /// <summary>
        /// In multi-device mode, Connect is only possible with at least one selected device.
        /// </summary>
        public override bool CanConnect => MultiDeviceMode ? SelectedDevices.Any() : base.CanConnect;

        public bool IsFirmwareSelected => SelectedFirmwareImage != null;

        public FirmwareInfo SelectedFirmwareImage
        {
            get { return _selectedFirmwareImage; }
            set
            {
                _selectedFirmwareImage = value;
                RaisePropertyChanged();
                // Re-raising the command makes bindings take a new instance whose CanExecute
                // reflects IsFirmwareSelected.
                RaisePropertyChanged(() => FlashFirmwareCommand);
                RaisePropertyChanged(() => IsFirmwareSelected);
            }
        }

        /// <summary>
        /// The image service is queried on every read, and the list is not cached.
        /// </summary>
        public IEnumerable<FirmwareInfo> AvailableFirmwareImages =>
            IoC.Get<IFirmwareImageService>().ListAll();

        public bool MultiDeviceMode
        {
            get { return _multiDeviceMode; }
            set
            {
                _multiDeviceMode = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => ConnectCommand);       // refreshes 'IsConnected'
                RaisePropertyChanged(() => FlashFirmwareCommand); // refreshes 'CanExecute'
            }
        }

        public string SingleModeHeaderText => "Single-device mode";
        public string MultiModeHeaderText => "Multi-device mode";
        public bool AutoFlashWhenComPortConnects
        {
            get { return _autoFlashWhenComPortConnects; }
            set
            {
                if (value.Equals(_autoFlashWhenComPortConnects)) return;
                _autoFlashWhenComPortConnects = value;
                RaisePropertyChanged();
                // Turning auto-flash on also turns auto-connect on, because the auto-flash step
                // only runs inside the auto-connect branch of SerialPortServiceOnPortsChanged.
                // Turning it off leaves auto-connect unchanged.
                if (_autoFlashWhenComPortConnects)
                    AutoConnectWhenComPortAdded = true; 
            }
        }

        public bool AutoConnectWhenComPortAdded
        {
            get { return _autoConnectWhenComPortAdded; }
            set
            {
                if (value.Equals(_autoConnectWhenComPortAdded)) return;
                _autoConnectWhenComPortAdded = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is lazily filtered, so every enumeration reflects the Selected flags at that
        /// moment.
        /// </summary>
        IEnumerable<DeviceViewModel> SelectedDevices =>
            Devices.Where(dev => dev.Selected);

        public ObservableUICollection<DeviceViewModel> Devices { get; }


        public static FirmwareDownloaderViewModel DesignInstance
        {
            get
            {
                // The design instance uses the default SimpleIoc creator and three sample rows in
                // different flash states.
                IGs01Creator creator = SimpleIoc.Default.GetInstance<IGs01Creator>();
                FirmwareDownloaderViewModel fdlvm = new FirmwareDownloaderViewModel();
                fdlvm.Devices.Add(new DeviceViewModel(creator, "COM1")
                {
                    Selected = true,
                    FlashStatus = "Entering bootloader",
                });
                fdlvm.Devices.Add(new DeviceViewModel(creator, "COM2")
                {
                    FlashStatus = "Downloading",
                    FlashProgress = 43,
                });
                fdlvm.Devices.Add(new DeviceViewModel(creator, "COM3"));
                return fdlvm;
            }
        }


        public AsyncCommand FlashFirmwareCommand
        {
            get
            {
                // In single mode, the command flashes the base GS01 and is enabled when an image
                // is selected.
                if (!MultiDeviceMode)
                    return new WriteToGs01Command(GS01,
                        async _ => await FlashOneDeviceAsync().ConfigureAwait(false),
                        _ => IsFirmwareSelected);

                // In multi mode, the command needs an image, at least one selected device, and
                // every selected device connected. The Any check is needed because All returns
                // true for an empty selection.
                return new AsyncCommand(_ => FlashDevicesAsync(), _ =>
                            IsFirmwareSelected &&
                            SelectedDevices.Any() &&
                            SelectedDevices.All(dev => dev.GS01.IsConnected));
            }
        }

        public AsyncCommand ResetCalibrationCommand
        {
            get
            {
                // Writes the CalReset attribute and completes when the device acknowledges.
                return new WriteToGs01Command(GS01, _ => GS01.ServicePort.WriteAndWaitForAckAsync( new ServicePortMessage(ServicePortAttribute.CalReset, eServicePortOperation.Write) ));
            }
        }

        public ICommand ModeSelectionChanged
        {
            get
            {
                return new CommandBase(args =>
                {
                    Logger.LogDebug("ModeSelectionChanged({0})", args);
                    // Any argument other than the multi-mode header string, including null or a
                    // non-string, selects single mode.
                    MultiDeviceMode = (MultiModeHeaderText.Equals(args as string));
                });
            }
        }


        /// <summary>
        /// In multi mode this works as a toggle. If connected, it disconnects every currently
        /// selected device. Otherwise it connects the selected devices one after another.
        /// </summary>
        protected override async Task ConnectAsync()
        {
            if (MultiDeviceMode)
            {
                if (_isConnected)
                {
                    foreach (DeviceViewModel device in SelectedDevices)
                        device.GS01.ServicePort.Disconnect();
                    _isConnected = false;
                }
                else
                {
                    foreach (DeviceViewModel device in SelectedDevices)
                    {
                        try
                        {
                            await device.GS01.ConnectAsync(false, false).ConfigureAwait(true);
                            device.FlashStatus = "Connected";
                            device.FlashProgress = 0; // makes flashing status/progress visible
                        }
                        catch (Exception e)
                        {
                            device.FlashStatus = e.Message;
                            // The exception is rethrown, so later devices are not attempted and
                            // _isConnected remains false.
                            throw;
                        }
                    }
                    _isConnected = true;
                }
                // _isConnected is a plain field, so its dependants are notified by hand here.
                RaisePropertyChanged(()=>IsConnected);
                RaisePropertyChanged(()=>ConnectButtonText);
            }
            else
            {
                await base.ConnectAsync().ConfigureAwait(true);
            }
        }

        private async Task FlashDevicesAsync()
        {
            RefreshFirmwareIfBasedOnLocalFile();
            List<Task> tasks = new List<Task>();
            // Select starts every flash immediately, so devices download in parallel.
            // FlashDeviceAsync catches all exceptions, so WhenAll completes normally and failures
            // show only in each row's FlashStatus.
            tasks.AddRange( SelectedDevices.Select(FlashDeviceAsync) );
            await Task.WhenAll(tasks);
        }

        private async Task FlashDeviceAsync(DeviceViewModel dev)
        {
            // Status and progress are reset before each run, so values from an earlier run are not
            // shown.
            dev.FlashProgress = 0;
            dev.FlashStatus = "Starting FW download";
            try
            {
                await dev.FlashFirmwareAsync(SelectedFirmwareImage).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                dev.FlashStatus = e.Message;
            }
        }

        private async Task FlashOneDeviceAsync()
        {
            RefreshFirmwareIfBasedOnLocalFile();
            // The failure is kept so that the error dialog opens only after the finally block has
            // cleared BusyText. On success, the return skips the dialog.
            Exception failure;
            try
            {
                BusyText = "Entering bootloader and downloading firmware";
                await Task.Delay(TimeSpan.FromMilliseconds(10)).ConfigureAwait(true); // gives UI a bit of time to update busy state
                await GS01.FlashFirmwareAsync(SelectedFirmwareImage, OnGs01FirmwareDownloadChanged).ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                failure = e;
            }
            finally
            {
                BusyText = null;
            }
            await _dialogService.ShowError(failure, "Firmware download failed", "OK", null).ConfigureAwait(true);
        }

        private void RefreshFirmwareIfBasedOnLocalFile()
        {
            // When an image has a file name, it is reloaded before every flash.
            if (!string.IsNullOrEmpty(SelectedFirmwareImage?.FileName))
                SelectedFirmwareImage.Reload();
        }

        private void OnGs01FirmwareDownloadChanged(FirmwareDownloadEventArgs e)
        {
            // A progress event without a message keeps the previous text, while the progress value
            // is always updated.
            if (e.Message != null)
                BusyText = e.Message;
            BusyProgress = e.Progress;
        }

        protected override void SerialPortServiceOnPortsChanged(object sender, PortsChangedArgs portsChangedArgs)
        {
            // The new list is compared against ComPorts before the base handler runs. Only the
            // first unseen port is treated as added, even when several appear at once.
            string addedComPort = portsChangedArgs.SerialPorts.FirstOrDefault(port => !ComPorts.Contains(port));
            base.SerialPortServiceOnPortsChanged(sender, portsChangedArgs);
            UpdateDeviceList();

            // A removal alone, or no change, stops here after the device list has been refreshed.
            if (String.IsNullOrEmpty(addedComPort))
                return;

            if (MultiDeviceMode)
                return;

            if (AutoConnectWhenComPortAdded)
            {
                // Runs on the UI thread: selects the added port, connects, and then flashes only
                // if auto-flash is on and an image is chosen.
                IoC.Get<IDispatcher>().CheckBeginInvokeOnUI(async () =>
                {
                    ComPort = addedComPort;
                    await ConnectAsync().ConfigureAwait(true);
                    if (AutoFlashWhenComPortConnects && (SelectedFirmwareImage != null))
                    {
                        GS01.ServicePort.Write("?");
                        FlashFirmwareCommand.Execute(null);
                    }
                });
            }
        }


        /// <summary>
        /// Keeps the PropertyChanged subscriptions matched to the collection contents, so removed
        /// rows no longer trigger command refreshes.
        /// </summary>
        void Devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DeviceViewModel removedDeviceViewModel in e.OldItems.OfType<DeviceViewModel>())
                {
                    Logger.LogDebug("Removing {0}@{1}", removedDeviceViewModel.GS01.TagName, removedDeviceViewModel.ComPort);
                    removedDeviceViewModel.PropertyChanged -= OnDeviceSelected;
                }
            }
            if (e.NewItems != null)
            {
                foreach (DeviceViewModel addedDeviceViewModel in e.NewItems.OfType<DeviceViewModel>())
                {
                    Logger.LogDebug("Adding {0}@{1}", addedDeviceViewModel.GS01.TagName, addedDeviceViewModel.ComPort);
                    addedDeviceViewModel.PropertyChanged += OnDeviceSelected;
                }
            }
            // ConnectCommand's CanExecute depends on CanConnect, which counts selected devices.
            ConnectCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Despite the name, this fires for any property change on a row, including GS01 and
        /// progress changes, not only Selected.
        /// </summary>
        void OnDeviceSelected(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(()=>FlashFirmwareCommand);
            ConnectCommand.RaiseCanExecuteChanged();
        }

        void UpdateDeviceList()
        {
            IoC.Get<IDispatcher>().CheckBeginInvokeOnUI(() =>
            {
                // Adds a row for each port that has none. Rows for ports that have disappeared are
                // then removed.
                foreach (string comPort in ComPorts.Where(comPort => Devices.All(dev => dev.ComPort != comPort)))
                    Devices.Add(new DeviceViewModel(Creator, comPort));

                // ToList takes a snapshot, so the removal loop does not enumerate Devices while
                // changing it.
                foreach (DeviceViewModel dead in Devices.Where(dev => !ComPorts.Contains(dev.ComPort)).ToList())
                    Devices.Remove(dead);
            });
        }


        /// <summary>
        /// One row per COM port. Its GS01 comes from creator.GetOrCreate, so a port may share its
        /// GS01 instance with other users of the creator.
        /// </summary>
        public class DeviceViewModel : ViewModelBase
        {
            private bool _selected;
            private string _flashStatus;
            private double _flashProgress;

            public DeviceViewModel([NotNull] IGs01Creator creator, [NotNull] string comPort)
            {
                if (creator == null) throw new ArgumentNullException("creator");
                if (comPort == null) throw new ArgumentNullException("comPort");

                GS01 = creator.GetOrCreate(comPort);
                // Every change on the GS01 is re-raised as a GS01 change, so bindings on paths
                // below GS01 refresh.
                GS01.PropertyChanged += ((sender, args) => RaisePropertyChanged(() => GS01));
            }

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    if (value.Equals(_selected)) return;
                    _selected = value;
                    RaisePropertyChanged();
                }
            }

            public GS01Base GS01 { get; }

            public double FlashProgress
            {
                get { return _flashProgress; }
                set
                {
                    if (value.Equals(_flashProgress)) return;
                    _flashProgress = value;
                    RaisePropertyChanged();
                }
            }

            /// <summary>
            /// The progress callback passed to GS01.FlashFirmwareAsync. A null message keeps the
            /// current status.
            /// </summary>
            void OnFirmwareDownloadChanged(FirmwareDownloadEventArgs args)
            {
                if (args.Message != null)
                    FlashStatus = args.Message;
                FlashProgress = args.Progress;
            }

            public string FlashStatus
            {
                get { return _flashStatus; }
                set
                {
                    if (value == _flashStatus) return;
                    _flashStatus = value;
                    RaisePropertyChanged();
                }
            }

            public string ComPort
            {
                // Read from the GS01's service port, not from the string passed to the
                // constructor.
                get { return GS01.ServicePort.ComPort; }
            }
            public override string ToString()
            {
                return String.Format("Selected: {0}, GS01: {1}, FlashProgress: {2}, FlashStatus: {3}, ComPort: {4}", Selected, GS01, FlashProgress, FlashStatus, ComPort);
            }

            /// <summary>
            /// Exceptions propagate to the caller. FlashDeviceAsync catches them and shows the
            /// message in the row.
            /// </summary>
            public async Task FlashFirmwareAsync(FirmwareInfo selectedFirmwareImage)
            {
                await GS01.FlashFirmwareAsync(selectedFirmwareImage, OnFirmwareDownloadChanged);
            }
        }
    }
}
