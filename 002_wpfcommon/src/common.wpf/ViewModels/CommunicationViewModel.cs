/*
 * Backs a WPF view that reads a device's radio communication settings over its service port, lets
 * the user edit and validate them, and writes them back. ReadAsync fills the provisioning record,
 * gateway type, safety parameter response, optional endpoint EEPROM data and the retry, rate and
 * timeout attributes. The setters of DeviceTag, JoinKey and NetworkId validate each value and,
 * when it is valid, copy it into ProvisionInfo. WriteAsync then sends the edited state in a fixed
 * sequence that ends in a device reset; its enable condition requires a stored safety parameter
 * response and no validation errors. GenerateYpifFileAsync writes a .ypif file from the
 * provisioning data and MAC address before running that same write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.communication;
using common.ServicePort.Messages;
using common.Communication;
using common.Communication.GSAP;
using common.Communication.Profisafe.DataFormat;
using common.Properties;
using common.Utilities;
using common.wpf.Commands;
using common.wpf.Messages;
using common.wpf.Services;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;

namespace common.wpf.ViewModels
{
    /// <summary>
    /// Validation errors are tracked per property through AddError and RemoveError; the
    /// ErrorsChanged handler set up in the constructor re-evaluates both write commands whenever
    /// that set changes.
    /// </summary>
    public class CommunicationViewModel : Gs01ViewModelBase
    {
        /// <summary>
        /// Default output folder for generated .ypif files is the user's Personal folder;
        /// SelectYpifFolderCommand can replace it.
        /// </summary>
        private string _ypifFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// True means explicit provisioning with tag, network id and join key. False means
        /// over-the-air provisioning: the three fields are no longer validated and WriteAsync
        /// restores communication factory defaults instead of provisioning.
        /// </summary>
        private bool _isExplicitProvision = true;
        /// <summary>
        /// Tag values the view attaches to provision-mode items. SelectedProvisionModeItem compares
        /// only against TagOTA, so any other text, including null, selects explicit mode.
        /// </summary>
        public string TagOTA { get { return "OTA";}}
        public string TagExplicit { get { return "Explicit"; } }
        /// <summary>
        /// Holds the editable IPar0 byte: filled from the safety parameter response by ReadAsync
        /// and copied back into it by WriteProfisafeConfigurationAsync.
        /// </summary>
        public IPar IPar0 { get; } = new IPar();

        private ServicePortCommProvisionMsg.communication_provision_t _provisionInfo;
        private ServicePortCommGatewayTypeMessage.eGatewayType? _gatewayType;

        /// <summary>
        /// Raw endpoint configuration bytes; read and written only while ShallWriteEndpointConfig
        /// is set.
        /// </summary>
        private uint8_t[] _endPointConfig;
        /// <summary>
        /// Last safety parameter response; null until a read stores it and reset to null when the
        /// device changes. DataHasBeenRead reports whether it is set, and
        /// WriteProfisafeConfigurationAsync reuses this same object as its write message.
        /// </summary>
        private ServicePortCommFParMsg _fParResponse;

		#region staging fields

		// Publish retry factor
		private byte? _publishFactor;
		// Reconnect retry factor
		private byte? _reconnectFactor;
		// join request interval
		private byte? _joinFrequency;
		// communication fallback delay
		private comm_timeout_t _communicationTimeout;
		private byte? _contractFrequency;
		/// <summary>
		/// When set, WriteAsync provisions with the type selected in GatewayType; otherwise it uses
		/// the type last read from the device.
		/// </summary>
		bool _shallWriteGatewayType;
		bool _shallWriteEndpointConfig;
		private IDialogService _dialogService;
		/// <summary>
		/// Gateway type handed to ProvisionAsync. ReadAsync sets it from the device; WriteAsync
		/// overwrites it by casting GatewayType, which maps enum members by numeric value.
		/// </summary>
		private eGsap.eGatewayType _gwTypeToSet;
		private bool _valueFormatIsSupported;
		private string _deviceTag;
		private string _joinKey;
		private int? _networkId;

		#endregion



		public string DeviceTag
		{
			get { return _deviceTag; }
			// Every assignment raises the change and revalidates, even when the value is
			// unchanged; ValidateDeviceTag copies a valid tag into ProvisionInfo.
			set
			{
				_deviceTag = value;
				RaisePropertyChanged(() => DeviceTag);
				ValidateDeviceTag();
			}
		}

		public string JoinKey
		{
			get { return _joinKey; }
			set
			{
				_joinKey = value;
				RaisePropertyChanged(() => JoinKey);
				ValidateJoinKey();
			}
		}

		public int? NetworkId
		{
			get { return _networkId; }
			set
			{
				_networkId = value;
				RaisePropertyChanged(() => NetworkId);
				ValidateNetworkId();
			}
		}

		public bool ValueFormatIsSupported
		{
			get { return _valueFormatIsSupported; }
			set
			{
				if(_valueFormatIsSupported == value) return;
				_valueFormatIsSupported = value;
				RaisePropertyChanged(() => ValueFormatIsSupported);
			}
		}

		public ServicePortCommProvisionMsg.communication_provision_t ProvisionInfo
        {
            get { return _provisionInfo; }
            // A new record is pushed into JoinKey (as hex text), NetworkId (as a decimal) and
            // DeviceTag in that order. Each of those setters revalidates and, when valid, writes
            // the value back into this same record.
            set
            {
                if (Equals(value, _provisionInfo))
                {
                    return;
                }

                _provisionInfo = value;

                JoinKey = _provisionInfo.JoinKeyAsHexString;
                NetworkId = _provisionInfo.NetworkIdDecimal;
				DeviceTag = _provisionInfo.TagAsString;
                RaisePropertyChanged(() => ProvisionInfo);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; the constructor sets it to Collapsed.
        /// </summary>
        public Visibility SuperuserControlVisibility { get; set; }

		private IDialogService DialogService
		{
			// Obtained through GetService on first use unless the constructor supplied one.
			// Callers still check the result for null, so a missing service only suppresses their
			// dialogs.
			get { return _dialogService ?? (_dialogService = GetService<IDialogService>()); }
			set { _dialogService = value; }
		}

		public IEnumerable<ServicePortCommGatewayTypeMessage.eGatewayType> GatewayTypes
        {
            get
            {
                // Lists every member of the enum, ordered by underlying value, for the gateway
                // type picker.
                return Enum.GetValues(typeof(ServicePortCommGatewayTypeMessage.eGatewayType))
                           .Cast<ServicePortCommGatewayTypeMessage.eGatewayType>();
            }
        }

        public ServicePortCommGatewayTypeMessage.eGatewayType? GatewayType
        {
            get { return _gatewayType; }
            set
            {
                if (value == _gatewayType)
                {
                    return;
                }
                _gatewayType = value;
                RaisePropertyChanged(() => GatewayType);
            }
        }

        public uint8_t[] EndPointConfig
        {
            get { return _endPointConfig; }
            set
            {
                if (Equals(value, _endPointConfig)) return;
                _endPointConfig = value;
                RaisePropertyChanged(() => EndPointConfig);
            }
        }

        /// <summary>
        /// Null until a safety parameter response has been read; ReadAsync raises its change after
        /// storing one.
        /// </summary>
        public fparam_t FParam { get { return _fParResponse?.FParam; } }

		public byte? PublishFactor
		{
			get { return _publishFactor; }
			set
			{
				// Both sides are widened to int? before comparing, so an unchanged value, null to
				// null included, raises no notification. Null means the value was never read, and
				// WriteAttributeAsync then skips it.
				int? newValue = value;
				int? oldValue = _publishFactor;
				if (newValue == oldValue) return;
				_publishFactor = value;
				RaisePropertyChanged(()=>PublishFactor);
			}
		}

		public byte? ReconnectFactor
		{
			get { return _reconnectFactor; }
			set
			{
				int? newValue = value;
				int? oldValue = _reconnectFactor;
				if (newValue == oldValue) return;
				_reconnectFactor = value;
				RaisePropertyChanged(() => ReconnectFactor);
			}
		}

		public byte? JoinFrequency
		{
			get { return _joinFrequency; }
			set
			{
				int? newValue = value;
				int? oldValue = _joinFrequency;
				if (newValue == oldValue) return;
				_joinFrequency = value;
				RaisePropertyChanged(() => JoinFrequency);
			}
		}


		public comm_timeout_t CommunicationTimeout
		{
			get { return _communicationTimeout; }
			set
			{
				// Compared by reference, so every newly built comm_timeout_t counts as a change
				// even with equal contents; ReadAsync builds a fresh one on each read.
				if (ReferenceEquals(value, _communicationTimeout)) return;
				_communicationTimeout = value;
				RaisePropertyChanged(() => CommunicationTimeout);
			}
		}


		public byte? ContractFrequency
		{
			get { return _contractFrequency; }
			set
			{
				int? newValue = value;
				int? oldValue = _contractFrequency;
				if (newValue == oldValue) return;
				_contractFrequency = value;
				RaisePropertyChanged(() => ContractFrequency);
			}
		}

		public bool ShallWriteGatewayType
		{
			get { return _shallWriteGatewayType; }
			set
			{
				if (value.Equals(_shallWriteGatewayType)) return;
				_shallWriteGatewayType = value;
				RaisePropertyChanged(() => ShallWriteGatewayType);
			}
		}

		public string YpifFilename
		{
			// Built on each get as folder\MAC-tag.ypif. A missing hardware record or MAC is
			// replaced by fixed error text. Every character invalid in file names becomes an
			// underscore via Split and Join; for example, the valid tag A\B gives A_B.
			get
			{
				string errorHard = "Unknown MAC address";
				string macAddress = GS01.HardwareInfo == null || !GS01.HardwareInfo.HasMAC ? errorHard : GS01.HardwareInfo.MAC.AsHexString("{1}");
				string errorTag = "Unknown tag name";
				string tag = string.IsNullOrEmpty(ProvisionInfo?.TagAsString) ? errorTag : string.Join("_", ProvisionInfo.TagAsString.Split(Path.GetInvalidFileNameChars()));

				return Path.Combine(YpifFolder, "{0}-{1}.ypif".SafeStringFormat(macAddress, tag));
			}
		}

		public string YpifFolder
		{
			get { return _ypifFolder; }
			set
			{
				if (value == _ypifFolder) return;
				_ypifFolder = value;
				RaisePropertyChanged(()=>YpifFolder);
			}
		}

		public bool ShallWriteEndpointConfig
		{
			get { return _shallWriteEndpointConfig; }
			set
			{
				if (value.Equals(_shallWriteEndpointConfig)) return;
				_shallWriteEndpointConfig = value;
				RaisePropertyChanged(() => ShallWriteEndpointConfig);
			}
		}

		public object SelectedProvisionModeItem
		{
			// Accepts either an element whose Tag holds the mode text or a plain string. Any other
			// object yields null text, which counts as explicit. There is no getter, so the view
			// can only push selections into it.
			set
			{
				var frameworkElement = value as FrameworkElement;
				string textValue = frameworkElement?.Tag as string;

				if (value is string)
				{
					textValue = (string)value;
				}
				IsExplicitProvision = textValue != TagOTA;
			}
		}

		public bool IsExplicitProvision
		{
			get { return _isExplicitProvision; }
			set
			{
				if (_isExplicitProvision == value) return;
				_isExplicitProvision = value;
				RaisePropertyChanged(() => IsExplicitProvision);
				// Each field is required only in explicit mode, so switching mode re-runs all
				// three validations; in OTA mode they just remove their errors.
				UpdateValidation();
			}
		}
		[UsedImplicitly]
		public AsyncCommand ReadCommand
		{
			get
			{
				// A new command wrapping ReadAsync is created on each get.
				return new WriteToGs01Command(GS01, _ => ReadAsync());
			}
		}

		public bool DataHasBeenRead { get { return _fParResponse != null; } }

		public AsyncCommand WriteCommand { get; }

		public bool CanWriteProvisioning { get
		{
			// Writing needs the safety parameter response from a read, because
			// WriteProfisafeConfigurationAsync reuses it, and no outstanding validation errors.
			return DataHasBeenRead && !HasErrors;
		} }

        public AsyncCommand GenerateYpifFileAndWriteProvisionCommand { get; }



		public ICommand SelectYpifFolderCommand
		{
			get
			{
				return new CommandBase(_ =>
				{
					var folderSelector = IoC.Get<ISelectFolderService>();
					folderSelector.Title = "Select folder for saving .ypif files";
					// ShowDialog returns a nullable bool; false or null leaves the folder
					// unchanged.
					if (folderSelector.ShowDialog() == true)
					{
						YpifFolder = folderSelector.FileName;
					}
				});
			}
		}

		public AsyncCommand ResetCommunicationCommand
		{
			get
			{
				return new WriteToGs01Command(GS01, async _ =>
				{
					// Resets, then re-reads so the view shows the device's new values. ReadAsync
					// catches and reports its own errors, so this catch only sees a failing reset.
					// The busy indicator is cleared in finally either way.
					try
					{
						MessengerInstance.Send(new BusyMessage("Resetting ALL communication settings"));
						await GS01.ResetAllConfigurationParametersAsync(true);
						await ReadAsync();
						MessengerInstance.Send(new MessageBoxMessage("Radio configuration reset", "You may now configure the device"));
					}
					catch (Exception e)
					{
						MessengerInstance.Send(new MessageBoxMessage("Error resetting configuration", e));
					}
					finally
					{
						MessengerInstance.Send(new BusyMessage(false));
					}
				});
			}
		}

		public CommandBase GenerateRandomKey
		{
			// The random key goes through the JoinKey setter, so it is validated and copied into
			// ProvisionInfo exactly like typed input.
			get { return new CommandBase(_ => JoinKey = ProvisionInfo.GenerateRandomJoinkey().AsHexString("{1}")); }
		}

		public WriteToGs01Command DeprovisionRadioCommand
		{
			get
			{
				return new WriteToGs01Command(GS01, async _ =>
				{
					try
					{
						// Same factory-default call, with argument 1, that WriteAsync makes in OTA
						// mode; no busy message is shown here.
						await GS01.CommunicationFactoryDefaultAsync(1);
						await ReadAsync();
						MessengerInstance.Send(new MessageBoxMessage("Radio reset to factory defaults"));
					}
					catch (Exception e)
					{
						MessengerInstance.Send(new MessageBoxMessage("Error!", e));
					}
				});
			}
		}

		public CommunicationViewModel(IGs01Creator creator = null, IDialogService dialogService = null, IMessenger messenger = null) : base(messenger, creator)
		{
			// The constructor subscribes to the device's property changes and then seeds an empty
			// provision record, which already runs the field validations. It then wires both write
			// commands; the YPIF command additionally needs a known MAC address.
			if (dialogService != null)
			{
				DialogService = dialogService;
			}
			GS01.PropertyChanged += OnGS01OnPropertyChanged;
			InitializeProvisionInfo();

			SuperuserControlVisibility = Visibility.Collapsed;
			WriteCommand = new WriteToGs01Command(GS01, _ => WriteAsync(), _ => CanWriteProvisioning);


			GenerateYpifFileAndWriteProvisionCommand = new AsyncCommand(_ => GenerateYpifFileAsync(),
				_ => WriteCommand.CanExecute(null) && (GS01.HardwareInfo?.HasMAC ?? false));

			// CanWriteProvisioning depends on HasErrors, so any change in validation errors must
			// refresh both commands' enabled state.
			ErrorsChanged += (o, e) =>
			{
				WriteCommand.RaiseCanExecuteChanged(); GenerateYpifFileAndWriteProvisionCommand.RaiseCanExecuteChanged();
			};
		}

		/// <summary>
		/// Called at construction and on every device change, so values from a previous device do
		/// not stay in the form.
		/// </summary>
		private void InitializeProvisionInfo()
		{
			// Initialize provision information
			ProvisionInfo = new ServicePortCommProvisionMsg.communication_provision_t()
			{
				Joinkey = "".AsUint8Array(),
				NetworkId = "".AsUint8Array(),
				Tag = "".ToCharArray()
			};
		}

        private void OnGS01OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
			// Runs on every property change of the device object. SIL2 firmware turns endpoint
			// configuration off; once cleared, the flag stays false until it is set again through
			// its property.
			if (GS01.FirmwareInfo != null)
			{
				if (GS01.FirmwareInfo.IsSIL2 == true)
				{
					ShallWriteEndpointConfig = false;
				}
			}

			// Value formats are supported from firmware 3.5.0 onward.
			ValueFormatIsSupported = GS01.FirmwareInfo?.VersionNumber >= new Version(3, 5, 0);
			// Rebinds the YPIF command, whose CanExecute depends on the device's MAC address.
			RaisePropertyChanged(() => GenerateYpifFileAndWriteProvisionCommand);
        }

	    protected override void OnGs01Changed(GS01ChangedMessage msg)
	    {
		    // The handler is removed before the base call and added after it, so if the base
		    // replaces the GS01 instance the subscription follows the current one. Clearing
		    // _fParResponse makes DataHasBeenRead false, which blocks writes until the new device
		    // has been read.
		    GS01.PropertyChanged -= OnGS01OnPropertyChanged;
		    InitializeProvisionInfo();
		    _fParResponse = null;
			base.OnGs01Changed(msg);
			GS01.PropertyChanged += OnGS01OnPropertyChanged;
		}

		public async Task ReadAsync()
        {
			// Connects on demand, then reads in this order: version, hardware id, MAC, provision
			// record, gateway type, safety parameters, optional endpoint configuration, four byte
			// attributes and the timeout. A failure stops the sequence there, so earlier values
			// are updated and later ones keep their old values. It is logged and shown, and
			// finally re-evaluates the write commands in every case.
			try
			{
				if (!GS01.IsConnected)
				{
					await GS01.ConnectAsync();
				}
					// Read firmware version and hardware id
					await GS01.ReadAttributeAsync<ServicePortMessage>("APPLICATION_ATTRID_VERSION");
					await GS01.ReadAttributeAsync<ServicePortMessage>("APPLICATION_ATTRID_HWID");
					await GS01.ReadMacAsync();

					// Read provision information
					ServicePortCommProvisionMsg provisionInfoRequestMsg
						= new ServicePortCommProvisionMsg()
						{
							Operation = eServicePortOperation.Read
						};

				    ProvisionInfo = (await GS01.ServicePort.WriteAndWaitForResponseAsync(provisionInfoRequestMsg))
					    .ProvisionInfo;

					// Read gateway type
					ServicePortCommGatewayTypeMessage gatewayTypeMessage
						= await
							GS01.ServicePort.WriteAndWaitForResponseAsync(new ServicePortCommGatewayTypeMessage());
					GatewayType = gatewayTypeMessage.GatewayType;
					// Keeps the device's current type in its other enum form for WriteAsync to use
					// when ShallWriteGatewayType is off.
					_gwTypeToSet = gatewayTypeMessage.GsapGatewayType;

	                _fParResponse = await GS01.ServicePort.WriteAndWaitForResponseAsync(new ServicePortCommFParMsg { Operation = eServicePortOperation.Read });
					// Throws for an undefined IPar0 value, which skips the remaining reads;
					// _fParResponse is already stored at that point, so DataHasBeenRead is still
					// true.
					UpdateGasConfigFromIPar0();
				    RaisePropertyChanged(()=>FParam);
					RaisePropertyChanged(() => WriteCommand);
					RaisePropertyChanged(()=>DataHasBeenRead);
				if (ShallWriteEndpointConfig)
				{
					await ReadEndpointConfigAsync();
				}

				// Each of these four attributes is a single byte taken from the first data byte of
				// the response.
				PublishFactor = await ReadAttributeAsync("ATTRID_COMM_PUBLISH_FACTOR");

				ReconnectFactor = await ReadAttributeAsync("ATTRID_COMM_RECONNECT_FACTOR");


				JoinFrequency = await ReadAttributeAsync("ATTRID_COMM_JOIN_FREQ");

				ContractFrequency = await ReadAttributeAsync("ATTRID_COMM_CONTRACT_FREQ");

				ServicePortMessage commTimeoutResponse
					= await GS01.ReadAttributeAsync<ServicePortMessage>("ATTRID_COMM_TIMEOUT");

				CommunicationTimeout = new comm_timeout_t(commTimeoutResponse.Data);
            }
			catch (Exception e)
			{
				Logger.LogWarning("Error reading from device: {0}", e);
				MessengerInstance.Send(new MessageBoxMessage("Error reading from device!", e));
			}
			finally
			{
				WriteCommand.RaiseCanExecuteChanged();
				GenerateYpifFileAndWriteProvisionCommand.RaiseCanExecuteChanged();
			}
        }

        private void UpdateGasConfigFromIPar0()
        {
            // Copies IPar0 only when the IPar enum defines it; otherwise it throws
            // NotSupportedException naming the value and the response. With no response, 0xFF is
            // checked instead.
            if (IPar.IsDefinedEnum(_fParResponse != null ? _fParResponse.IPar0 : (byte) 0xFF))
            {
                IPar0.Value = _fParResponse.IPar0;
            }
            else
            {
                throw new NotSupportedException(string.Format("Unsupported IPAR '{0}' in {1}", _fParResponse?.IPar0, _fParResponse));
            }
        }

        private async Task ReadEndpointConfigAsync()
        {
	        // Only a ServicePortException is caught; it turns endpoint handling off and is
	        // reported after the catch with a note that SIL2 firmware fails here. Other exceptions
	        // propagate to ReadAsync.
	        Exception error;
            try
            {
	            ServicePortEepromMessage response
		            = await GS01.ServicePort.WriteAndWaitForResponseAsync(
			            new ServicePortEepromMessage(eEepromPages.EndPointConfig));
                EndPointConfig
                    = response.EepromData.Select(b => (uint8_t)b)
                              .ToArray();
	            error = null;
            }
	        catch (ServicePortException exception)
	        {
		        ShallWriteEndpointConfig = false;
		        error = exception;
            }
	        if (DialogService != null && error != null)
	        {
		        await DialogService.ShowMessage("Failed to read the EEPROM: {0}.\n".SafeStringFormat(error.Message)
			        + "This is expected for SIL2 firmware", "Error reading Endpoint configuration", "OK", null);
	        }
        }

        public async Task WriteAsync()
        {
            // Order: log level, gateway type choice, provisioning or factory defaults, safety
            // parameters, optional endpoint EEPROM, attribute writes, then a reset with wait for
            // reboot. A failing step skips all later ones, the reset included, and shows an error;
            // finally always clears the busy indicator.
            try
            {
                MessengerInstance.Send(new BusyMessage("Writing communication parameters"));
				await SetLogLevelAsync();

	            if (ShallWriteGatewayType)
		            if (GatewayType != null) _gwTypeToSet = ((eGsap.eGatewayType)GatewayType);

                if (IsExplicitProvision)
                {
					// Sends the tag, network id and join key bytes that validation stored in
					// ProvisionInfo, then adopts the record the device returns.
					ServicePortCommProvisionMsg response = await GS01.ProvisionAsync(ProvisionInfo.TagAsString, ProvisionInfo.NetworkId, ProvisionInfo.Joinkey,  _gwTypeToSet);

		            ProvisionInfo = response.ProvisionInfo;
                }
                else
                {
                    await GS01.CommunicationFactoryDefaultAsync(1);
                }


				// Relies on _fParResponse from an earlier read; the command path guarantees this
				// through CanWriteProvisioning.
				await WriteProfisafeConfigurationAsync();

				if (ShallWriteEndpointConfig)
	            {
					await WriteEndpointConfigurationAsync();
                }

				await WriteAdvancedConfigAsync();

				MessengerInstance.Send(new BusyMessage("Waiting for device reboot"));
				await GS01.ResetAsync(true);


				string description = IsExplicitProvision ? "Provisioning is done" : "Ready for OTA provisioning";

				MessengerInstance.Send(new MessageBoxMessage("Configuration updated", description));
			}
			catch (Exception e)
			{
				MessengerInstance.Send(new MessageBoxMessage("Configuration failed", "Error writing configuration", e));
			}
			finally
			{
				MessengerInstance?.Send(new BusyMessage(false));
			}
		}

		private async Task SetLogLevelAsync()
		{
			await GS01.EnableCommunicationLogLevelAsync(eLogLevel.Log);
		}

		private async Task WriteProfisafeConfigurationAsync()
		{
			// Turns the read response into the write message in place, replacing only IPar0 and
			// sending every other safety parameter exactly as read.
			_fParResponse.Operation = eServicePortOperation.Write;
			_fParResponse.IPar0 = IPar0.Value;
			await GS01.ServicePort.WriteAndWaitForAckAsync(_fParResponse).ConfigureAwait(false);
		}

		private async Task WriteEndpointConfigurationAsync()
		{
			ServicePortEepromMessage response
				= await GS01.ServicePort.WriteAndWaitForResponseAsync(
					new ServicePortEepromMessage(eEepromPages.EndPointConfig, null, EndPointConfig));

			// Add a delay to ensure that the reset happens after writing is complete
			await Task.Delay(TimeSpan.FromSeconds(2));

			// The returned data is kept from its fourth byte on; for example, a 15-byte response
			// leaves 12 configuration bytes.
			EndPointConfig = response.EepromData.Skip(3).Select(b => (uint8_t)b).ToArray();
		}

	    private async Task WriteAdvancedConfigAsync()
	    {
			// write retry counters
			await WriteAttributeAsync("ATTRID_COMM_PUBLISH_FACTOR", PublishFactor);
			await WriteAttributeAsync("ATTRID_COMM_RECONNECT_FACTOR", ReconnectFactor);

			// write join and contract request rate
			await WriteAttributeAsync("ATTRID_COMM_JOIN_FREQ", JoinFrequency);
			await WriteAttributeAsync("ATTRID_COMM_CONTRACT_FREQ", ContractFrequency);

			// write communication fallback delay
			var writeMsg = new ServicePortMessage(ServicePortAttributeRegistry.GetAttribute(GS01, "ATTRID_COMM_TIMEOUT", "MODULE_ID_COMMUNICATION_CONFIG"), eServicePortOperation.Write).Add(CommunicationTimeout.AsBytes);
			await GS01.ServicePort.WriteAndWaitForAckAsync(writeMsg);

			// write publish factor
			await GS01.SetPublishFactorAsync(PublishFactor != null ? PublishFactor.Value : DefaultCommunicationSettings.Rev3_1.PublishFactor);
		}

		private async Task<byte> ReadAttributeAsync(string attrId)
		{
			// Returns only the first data byte; a response with no data throws and aborts the
			// calling read.
			ServicePortAttribute attr = ServicePortAttribute.Get(attrId);
			var response = await GS01.ReadAttributeAsync<ServicePortMessage>(attr);
			return response.Data[0];
		}

		private async Task WriteAttributeAsync(string attrid, byte? value)
		{
			// write value
			if (value != null)
			{
				var msg = new ServicePortMessage(ServicePortAttributeRegistry.GetAttribute(GS01, attrid, "MODULE_ID_COMMUNICATION_CONFIG"), eServicePortOperation.Write).Add((byte)value);
				await GS01.ServicePort.WriteAndWaitForAckAsync(msg);
			}
		}

		private async Task GenerateYpifFileAsync()
		{
			// A MAC address is required. The file is created on a worker thread before the write
			// runs, so it exists even if the write later fails. The five-second token only
			// prevents the task from starting once it has expired; it does not interrupt Create
			// while it runs.
			try
			{
				if (GS01.HardwareInfo == null || !GS01.HardwareInfo.HasMAC)
				{
					throw new NotSupportedException("Must read MAC address");
				}

				var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
				await Task.Run(
					() => _3rdParty.Yokogawa.Ypif.Create(ProvisionInfo,
														GS01.HardwareInfo.MAC,
														YpifFilename), timeout.Token);

				if (DialogService != null)
				{
					await DialogService.ShowMessageBox("Ypiff file {0} created".SafeStringFormat(YpifFilename),
						"Ypiff file created");
				}

				// Goes through the command so its execution handling applies; WriteAsync reports
				// its own errors, so the catch below only sees file and dialog failures.
				await WriteCommand.ExecuteAsync(null);
			}
			catch (Exception e)
			{
				Logger.LogWarning("Error generating YPIFF file: {0}", e);
				MessengerInstance.Send(new MessageBoxMessage("Error generating YPIFF file", e));
			}


        }

		private void UpdateValidation()
		{
			// Runs all three checks, because each one depends on the provision mode.
			ValidateDeviceTag();
			ValidateJoinKey();
			ValidateNetworkId();
		}

		private void ValidateDeviceTag()
		{
			if (!IsExplicitProvision)
			{
				RemoveError(() => DeviceTag);
				return;
			}

			if (string.IsNullOrEmpty(_deviceTag))
			{
				AddError("Device tag must be set", ()=>DeviceTag);
				return;
			}
			// The C# literal yields the regex class [A-Z0-9_\\-]: upper-case letters, digits,
			// underscore, a literal backslash and a trailing literal hyphen, 1 to DEVICETAG_LENGTH
			// times. A tag that is too long gets the length message even if it also contains
			// invalid characters.
			string regex = "^[A-Z0-9_\\\\-]{1," + ServicePortCommProvisionMsg.DEVICETAG_LENGTH + "}$";
			if (!Regex.IsMatch(_deviceTag, regex))
			{
				string error = _deviceTag.Length > ServicePortCommProvisionMsg.DEVICETAG_LENGTH
					? string.Format("Device tag is maximum {0} characters", ServicePortCommProvisionMsg.DEVICETAG_LENGTH)
					: "Device tag can only contain upper-case letters, numbers, _, \\ and -";
				AddError(error, ()=>DeviceTag);
				return;
			}
			// Only a valid tag reaches the record, so ProvisionInfo keeps the last valid tag while
			// the field shows an error.
			ProvisionInfo.TagAsString = _deviceTag;
			RemoveError(() => DeviceTag);
		}

		private void ValidateJoinKey()
		{
			if (!IsExplicitProvision)
			{
				RemoveError(() => JoinKey);
				return;
			}

			try
			{
				if (string.IsNullOrEmpty(_joinKey))
				{
					AddError("Join key must be set", ()=>JoinKey);
					return;
				}
				// Parsing may throw on non-hex text; the catch turns that into the same format
				// error as a wrong length.
				var bytes = _joinKey.AsUint8Array();
				// The parsed byte count must equal JOINKEY_COUNT; a valid key is stored into
				// ProvisionInfo only after its error is removed.
				if (bytes.Length != ServicePortCommProvisionMsg.JOINKEY_COUNT)
				{
					AddError("Join key must be a 32-digit hexadecimal number", ()=>JoinKey);
					return;
				}
				RemoveError(() => JoinKey);
				ProvisionInfo.Joinkey = bytes;
			}
			catch (Exception)
			{
				AddError("Join key must be a 32-digit hexadecimal number", ()=>JoinKey);
			}
		}

		private void ValidateNetworkId()
		{
			if (!IsExplicitProvision)
			{
				RemoveError(() => NetworkId);
				return;
			}

			if (_networkId == null)
			{
				AddError("Network id must be set", ()=>NetworkId);
				return;
			}

			// Accepts 2 through 65535 inclusive; 1 fails here and 65536 fails the next check.
			if (_networkId < 2)
			{
				AddError("Network id must be 2 or larger", ()=>NetworkId);
				return;
			}
			if (_networkId > 65535)
			{
				AddError("Network id must be less than 65535", ()=>NetworkId);
				return;
			}
			RemoveError(() => NetworkId);
			// Every accepted id fits in ushort, so the cast cannot overflow.
			ProvisionInfo.NetworkIdDecimal = (ushort?)_networkId;
		}

	    public void FillWithDesignTimeData()
	    {
			// Sample values for the designer; assigning ProvisionInfo runs the same validation as
			// read data.
			ProvisionInfo = new ServicePortCommProvisionMsg.communication_provision_t()
			{
				NetworkId = "0769".AsUint8Array(),
				Joinkey = "C0C1C2C3C4C5C6C7C8C9CACBCCCDCECF".AsUint8Array(),
				Tag = "GS01".ToCharArray()
			};
			GatewayType = ServicePortCommGatewayTypeMessage.eGatewayType.Nivis;
			EndPointConfig = "ABCDEF010203040506070809".AsUint8Array();
			
		}
	}
}
