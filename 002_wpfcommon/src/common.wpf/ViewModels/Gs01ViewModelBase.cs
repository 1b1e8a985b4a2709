/*
 * Ties a view model to one GS01 at a time and refreshes its connection properties when that device
 * or its status changes. The constructor takes the creator's GS01 for no named port and subscribes
 * to the port list, the device's connection status and GS01ChangedMessage; Dispose removes all
 * three. Setting ComPort only sends a GS01ChangedMessage, and OnGs01Changed moves the status
 * subscription to the new device and raises the properties. A status change re-raises IsConnected
 * and ConnectButtonText and makes WPF ask CanExecute of its commands again.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using common.ServicePort;
using common.wpf.Commands;
using common.wpf.Messages;
using common.wpf.WpfUtils;
using GalaSoft.MvvmLight.Messaging;

namespace common.wpf.ViewModels
{
    /// <summary>
    /// Base of the view models that work with a GS01: the GS01 of the chosen COM port (from <see cref="IGs01Creator"/>),
    /// connecting and disconnecting it, and the machine's COM ports as they appear and vanish. Choosing a COM port sends
    /// a <see cref="GS01ChangedMessage"/>, so every such view model on the same messenger moves to that GS01.
    /// </summary>
    public abstract class Gs01ViewModelBase : ViewModelBase, IDisposable
    {
        private readonly ISerialPortService _serialPortService;
        private string[] _comPorts;

        /// <summary>
        /// A messenger passed in replaces the default MessengerInstance, so only view models
        /// sharing it exchange GS01ChangedMessage. The creator falls back to the one registered in
        /// IoC.
        /// </summary>
        protected Gs01ViewModelBase(IMessenger messenger = null, IGs01Creator creator = null)
        {
            if (messenger != null)
                MessengerInstance = messenger;
            Creator = creator ?? IoC.Get<IGs01Creator>();
            _serialPortService = IoC.Get<ISerialPortService>();
            // The list is read before the subscription, so ComPorts has a value even if no
            // PortsChanged event ever arrives.
            _comPorts = _serialPortService.ComPorts;
            _serialPortService.PortsChanged += SerialPortServiceOnPortsChanged;

            GS01 = Creator.GetOrCreate();
            GS01.ServicePort.ConnectionStatusChanged += OnConnectionStatusChanged;
            // CanExecute reads CanConnect, which WPF asks again whenever OnConnectionStatusChanged
            // invalidates the requery.
            ConnectCommand = new AsyncCommand(_ => ConnectAsync(), _ => CanConnect);
            MessengerInstance.Register<GS01ChangedMessage>(this, OnGs01Changed);
        }

        public GS01Base GS01 { get; private set; }

        public IGs01Creator Creator { get; }

        public string[] ComPorts
        {
            get { return _comPorts; }
            private set
            {
                _comPorts = value;
                RaisePropertyChanged();
            }
        }

        public string ComPort
        {
            get { return GS01.ServicePort.ComPort; }
            set
            {
                // Setting the port already shown sends nothing. Any other value is passed to
                // GetOrCreate and broadcast, and GS01 itself changes only when OnGs01Changed
                // handles the message.
                if (value == ComPort)
                    return;
                MessengerInstance.Send(new GS01ChangedMessage(Creator.GetOrCreate(value)));
            }
        }

        public virtual bool IsConnected => GS01.IsConnected;

        public virtual bool CanConnect => !string.IsNullOrEmpty(ComPort);

        public string ConnectButtonText => IsConnected ? "Disconnect" : "Connect";

        public AsyncCommand ConnectCommand { get; }

        /// <summary>
        /// Disconnects the GS01 when it is connected, else opens its service port (no firmware check: the device may be
        /// in its bootloader).
        /// </summary>
        protected virtual async Task ConnectAsync()
        {
            if (GS01.IsConnected)
                GS01.Disconnect();
            else
                await GS01.ConnectAsync(false, false);
        }

        protected virtual void SerialPortServiceOnPortsChanged(object sender, PortsChangedArgs portsChangedArgs)
        {
            ComPorts = portsChangedArgs.SerialPorts;
        }

        protected virtual void OnGs01Changed(GS01ChangedMessage msg)
        {
            // The old device's event must be left before GS01 is replaced, else its status changes
            // would still raise this model's properties.
            GS01.ServicePort.ConnectionStatusChanged -= OnConnectionStatusChanged;
            GS01 = msg.GS01;
            GS01.ServicePort.ConnectionStatusChanged += OnConnectionStatusChanged;
            RaisePropertyChanged(nameof(GS01));
            RaisePropertyChanged(nameof(ComPort));
            // Calling the status handler directly refreshes IsConnected, the button text and
            // CanExecute for the new device, whose status may differ from the old one's.
            OnConnectionStatusChanged(this, EventArgs.Empty);
        }

        private void OnConnectionStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsConnected));
            RaisePropertyChanged(nameof(ConnectButtonText));
            // This makes WPF ask CanExecute of commands again, so ConnectCommand and
            // WriteToGs01Command follow IsConnected. It runs through WpfUtil.ExecuteOnUiThread.
            WpfUtil.ExecuteOnUiThread(CommandManager.InvalidateRequerySuggested);
        }

        public void AddError<T>(string error, Expression<Func<T>> property)
        {
            AddError(error, PropertyName(property));
        }

        public void RemoveError<T>(Expression<Func<T>> property)
        {
            RemoveError(PropertyName(property));
        }

        private static string PropertyName<T>(Expression<Func<T>> property)
        {
            // Only a member-access body works: () => ComPort gives "ComPort", while any other
            // lambda body fails the cast with InvalidCastException.
            return ((MemberExpression)property.Body).Member.Name;
        }

        public virtual void Dispose()
        {
            // Dispose undoes the subscriptions but does not disconnect the GS01, which the creator
            // may still hand to other view models.
            _serialPortService.PortsChanged -= SerialPortServiceOnPortsChanged;
            GS01.ServicePort.ConnectionStatusChanged -= OnConnectionStatusChanged;
            MessengerInstance.Unregister<GS01ChangedMessage>(this);
        }
    }
}
