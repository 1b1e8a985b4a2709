/*
 * Serves as the view model for a configuration screen that manages a list of devices, one per
 * available COM port, and runs read, provision and factory-default operations over each selected
 * device's service port. UpdateDeviceList keeps Devices in step with ComPorts, both at
 * construction and whenever the ports change. It also hooks every device so that any property
 * change re-evaluates the three commands. Each operation connects devices that are not yet
 * connected before sending messages. Busy state arrives through the messenger, and changing the
 * active tab or disposing drops every open connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using common;
using common.Bootloader;
using common.Communication;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.Messages;
using common.Utilities;
using common.wpf;
using common.wpf.Commands;
using common.wpf.Messages;
using common.wpf.ViewModels;
using common.wpf.WpfUtils;

namespace GS01Config.ViewModel
{
    public sealed class Gs01ConfigMainViewModel : Gs01ViewModelBase
    {
        #region Private Fields


        private bool _isBusy;
        private string _busyMessage;
        private ushort? _networkId;
        private uint8_t[] _joinkey;
        public ObservableUICollection<DeviceViewModel> Devices { get; } = new ObservableUICollection<DeviceViewModel>();

        private ServicePortCommGatewayTypeMessage.eGatewayType _gatewayTypeFactoryDefault = ServicePortCommGatewayTypeMessage.eGatewayType.Other;
        public ServicePortCommGatewayTypeMessage.eGatewayType GatewayTypeProvisioning { get; set; } = ServicePortCommGatewayTypeMessage.eGatewayType.Other;

        #endregion

        #region Construction

        public Gs01ConfigMainViewModel(IMessenger messenger = null, IGs01Creator creator = null)
          : base(messenger, creator)
        {
            // Any BusyMessage sent through the messenger drives the busy indicator, so long
            // operations elsewhere can show progress here.
            MessengerInstance.Register<BusyMessage>(this, msg =>
            {
                IsBusy = msg.IsBusy;
                BusyMessage = msg.Message;
            });

            UpdateDeviceList();

            ReadSelectedDevicesCommand = new AsyncCommand(ReadSelectedDevicesAsync,
                o => Devices.Any(dev => dev.Selected));


            ProvisionDevicesCommand = new AsyncCommand(ProvisionDevicesAsync, CanProvisionDevices);
            FactoryDefaultCommand = new AsyncCommand(FactoryDefaultSelectedDevicesAsync,
                o => Devices.Any(dev => dev.Selected));

            GS01.ServicePort.ConnectionStatusChanged += (sender, args) => RaisePropertyChanged(() => ConnectButtonText);
        }


        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                if (value == _busyMessage)
                    return;
                _busyMessage = value;
                RaisePropertyChanged(nameof(BusyMessage));
            }
        }

        /// <summary>
        /// The nullable backing field tells "never set" apart from 0: the getter reports 0 either
        /// way, but only an explicit assignment (even of 0) lets CanProvisionDevices pass.
        /// </summary>
        public ushort NetworkId
        {
            get { return _networkId ?? 0; }
            set
            {
                _networkId = value;
                RaisePropertyChanged(nameof(NetworkId));
                // Neither this setter nor Joinkey's checks for equality, so each assignment
                // notifies and re-evaluates whether provisioning can run.
                ProvisionDevicesCommand.RaiseCanExecuteChanged();
            }
        }

        public uint8_t[] Joinkey
        {
            get { return _joinkey; }
            set
            {
                _joinkey = value;
                RaisePropertyChanged(nameof(Joinkey));
                ProvisionDevicesCommand.RaiseCanExecuteChanged();
            }
        }


        public AsyncCommand ProvisionDevicesCommand { get; }

        public AsyncCommand ReadSelectedDevicesCommand { get; }
        public AsyncCommand FactoryDefaultCommand { get; }


        /// <summary>
        /// One message carrying the chosen gateway type as a single byte is built once and sent to
        /// every selected device in parallel, after all of them are connected.
        /// </summary>
        private async Task FactoryDefaultSelectedDevicesAsync(object o)
        {
            var message = new ServicePortMessage("ATTRID_COMM_GATEWAY", eServicePortOperation.Write, new byte[] {
                (byte) GatewayTypeFactoryDefault });
            await EnsureSelectedDevicesAreConnectedAsync().ConfigureAwait(false);
            var tasks = SelectedDevices.Select(dev => dev.GS01.ServicePort.WriteAndWaitForAckAsync(message, 1)).ToList();
            // Task.WhenAll is only awaited when at least one device is selected.
            if (tasks.Any())
                await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        private async Task EnsureSelectedDevicesAreConnectedAsync()
        {
            // Only devices that are not yet connected are connected, and these connections run in
            // parallel.
            var tasks = SelectedDevices.Where(dev => !dev.GS01.IsConnected).Select(dev => dev.GS01.ConnectAsync()).ToList();

            if (tasks.Any())
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This is evaluated again on each enumeration, so it reflects the selection at the moment
        /// of use.
        /// </summary>
        private IEnumerable<DeviceViewModel> SelectedDevices => Devices.Where(d => d.Selected);

        /// <summary>
        /// The bound value is ignored; any tab switch disconnects the main device and every
        /// connected listed device.
        /// </summary>
        public object ActiveTabItem
        {
            set
            {
                if (GS01.IsConnected)
                    GS01.Disconnect();
                foreach (var dev in Devices.Where(dev => dev.GS01.IsConnected))
                    dev.GS01.Disconnect();
            }
        }

        /// <summary>
        /// Lists every member of the enum, for a selection control.
        /// </summary>
        public IEnumerable<ServicePortCommGatewayTypeMessage.eGatewayType> GatewayTypes => Enum.GetValues(typeof(ServicePortCommGatewayTypeMessage.eGatewayType)).Cast<ServicePortCommGatewayTypeMessage.eGatewayType>();

        public ServicePortCommGatewayTypeMessage.eGatewayType GatewayTypeFactoryDefault
        {
            get { return _gatewayTypeFactoryDefault; }
            set
            {
                if (value == _gatewayTypeFactoryDefault) return;
                _gatewayTypeFactoryDefault = value;
                RaisePropertyChanged(nameof(GatewayTypeFactoryDefault));
            }
        }

        private bool CanProvisionDevices(object arg)
        {
            // Requires an explicitly set network ID, a join key of exactly JOINKEY_COUNT bytes,
            // and at least one selected device.
            return _networkId.HasValue && Joinkey != null && Joinkey.Length == ServicePortCommProvisionMsg.JOINKEY_COUNT && Devices.Any(dev => dev.Selected);
        }


        private async Task ProvisionDevicesAsync(object arg)
        {
            // The command may still be invoked when the conditions fail, so they are checked again
            // here.
            if (!CanProvisionDevices(arg)) return;

            // Unlike the factory-default path, devices are provisioned one after another.
            foreach (var dev in Devices.Where(d => d.Selected))
            {
                if (!dev.GS01.ServicePort.IsConnected)
                    await dev.GS01.ConnectAsync(true);

                var tagName = dev.GS01?.ProvisionInfo?.TagAsString;
                // An empty tag falls back to the serial number, e.g. serial 1234 gives
                // "GS01-SN1234", or "GS01-SN??" when no serial is available.
                if (string.IsNullOrWhiteSpace(tagName))
                    tagName = $"GS01-SN{dev.GS01?.HardwareInfo?.SerialNumber?.Value.ToString() ?? "??"}";
                // The selected gateway type is converted through ServicePortCommGatewayTypeMessage
                // into its GsapGatewayType form before being passed on.
                await dev.GS01.ProvisionAsync(tagName, NetworkId, Joinkey, new ServicePortCommGatewayTypeMessage(GatewayTypeProvisioning).GsapGatewayType);
            }
        }

        private async Task ReadSelectedDevicesAsync(object arg)
        {
            var attributes = new[]
            {
                ServicePortAttribute.VersionAttribute,
                ServicePortAttribute.HwId,
                ServicePortAttribute.CommunicationProvisionInfo
            };

            // Devices are read one after another, and each attribute is requested in turn with its
            // acknowledgement awaited.
            foreach (var dev in Devices.Where(d => d.Selected))
            {
                if (!dev.GS01.IsConnected)
                    await dev.GS01.ConnectAsync(false, false).ConfigureAwait(false);

                foreach (var att in attributes)
                {
                    await dev.GS01.ServicePort.WriteAndWaitForAckAsync(
                        new ServicePortMessage(att, eServicePortOperation.Read, null), 1, true).ConfigureAwait(false);
                }
                // The MAC attribute is picked from the device's FirmwareInfo.VersionNumber and is
                // requested after the other three reads.
                await dev.GS01.ServicePort.WriteAndWaitForAckAsync(
                    new ServicePortMessage(ServicePortAttribute.GetMac(dev.GS01.FirmwareInfo.VersionNumber),
                        eServicePortOperation.Read, null), 1, true).ConfigureAwait(false);
            }
        }

        #endregion

        #region Protected Helper Methods

        protected override void SerialPortServiceOnPortsChanged(object sender, PortsChangedArgs portsChangedArgs)
        {
            // The base handler runs first, so that ComPorts is updated before the device list is
            // resynced against it.
            base.SerialPortServiceOnPortsChanged(sender, portsChangedArgs);
            UpdateDeviceList();
        }
        #endregion

        #region Private Helper Methods

        private void UpdateDeviceList()
        {
            // Additions and removals to Devices are handed to the dispatcher's
            // CheckBeginInvokeOnUI.
            IoC.Get<IDispatcher>().CheckBeginInvokeOnUI(() =>
            {
                // Devices are keyed by COM port, so a port that already has a device gets no
                // second one.
                foreach (var comPort in ComPorts.Where(comPort => Devices.All(dev => dev.ComPort != comPort)))
                {
                    var dev = new DeviceViewModel(Creator, comPort);

                    // A property change on a device, such as its selection, can alter whether each
                    // of the three commands may run.
                    dev.PropertyChanged += (o, e) =>
                    {
                        ReadSelectedDevicesCommand.RaiseCanExecuteChanged();
                        ProvisionDevicesCommand.RaiseCanExecuteChanged();
                        FactoryDefaultCommand.RaiseCanExecuteChanged();
                    };
                    Devices.Add(dev);
                }

                // ToList takes a snapshot first, because removing items while enumerating Devices
                // itself would invalidate the enumeration.
                foreach (var dev in Devices.Where(dev => !ComPorts.Contains(dev.ComPort)).ToList())
                    Devices.Remove(dev);
            });
        }

        #endregion

        public override void Dispose()
        {
            // After the base cleanup, any connections still open on the main device or the listed
            // devices are closed.
            base.Dispose();
            if (GS01.IsConnected)
                GS01.Disconnect();
            foreach (var dev in Devices.Where(dev => dev.GS01.IsConnected))
                dev.GS01.Disconnect();
        }

    }

}
