/*
 * Implements a gateway client that exchanges GSAP messages over one TCP connection. ConnectAsync
 * opens the socket, starts a long-running receiver loop, opens a session, loads the device list
 * and then arms a timer that keeps refreshing it. Each outgoing request gets session and
 * transaction IDs and an empty slot in _pendingMessages. The receiver fills that slot by
 * transaction ID, and the waiting side polls it until a reply of the wanted type arrives.
 * Indications are routed by lease ID to subscription callbacks, while client and publisher lease
 * IDs are cached per device and requested on first use.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.GSAP;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using static common.Communication.GSAP.eGsap;
using common.Properties;
using common.Utilities;
using GalaSoft.MvvmLight.Messaging;

#endregion

namespace common.Communication.Gateway
{
	/// <summary>
	/// Subclasses supply the default address, port and gateway type, and must set MsgFactory before
	/// TcpClient is first read, because the client copies the factory only once, when it is
	/// created.
	/// </summary>
	public abstract class Gateway : IGateway, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Cleared and refilled on every GetDeviceListAsync call, whether from ConnectAsync or from
		/// the timer.
		/// </summary>
		public ObservableUICollection<IDevice> Devices { get; } = new ObservableUICollection<IDevice>();

		protected Gateway()
		{
			_logger = new Logger(GetType().Name);
		}

		protected abstract string DefaultIpAddress { get; }
		public abstract int Port { get; }
		public abstract eGatewayType GwType { get; }

		public string IpAddress
		{
			// Falls back to the subclass default until an address is set; setting null returns to
			// the default.
			get { return _ipAddress ?? DefaultIpAddress; }
			set
			{
				// Refused only while IsConnected is true, which needs a connected socket, a
				// non-zero session ID and a successful last poll.
				if(IsConnected)
				{
					throw new NotSupportedException("Cannot change IP after connecting to gateway");
				}
				_ipAddress = value;
			}
		}

		public ushort NetworkId { get; set; }

		public bool IsJoined(IDevice dev)
		{
			lock(DeviceLockObj)
			{
				// A device counts as joined when a listed device has the same network address,
				// compared as AddressBase, and its own IsJoined flag set. DeviceLockObj is static,
				// so this lock is shared by all gateway instances.
				return Devices.FirstOrDefault(d => (AddressBase) d.NetworkAddress == (AddressBase) dev.NetworkAddress && d.IsJoined) != null;
			}
		}

		public TimeSpan? DeviceListUpdatePeriod
		{
			get { return _deviceListUpdatePeriod; }
			set
			{
				// An unchanged value leaves the timer alone; any change reschedules it, and null
				// stops it.
				if(_deviceListUpdatePeriod == value)
				{
					return;
				}
				_deviceListUpdatePeriod = value;
				UpdateTimer();
			}
		}

		public async Task ConnectAsync(CancellationToken? token = null)
		{
			if(_isDisposing || _isDisposed)
			{
				throw new ObjectDisposedException($"{this}: {nameof(_isDisposing)}:{_isDisposing}, {nameof(_isDisposed)}:{_isDisposed}");
			}

			_logger.LogInfo("Connecting to {0}:{1}", IpAddress, Port);
			// With pre-increment in MakeAndSendMessageAsync, the first request after this gets
			// transaction ID 1.
			lock(_transactionIdLock)
			{
				// Reset transaction ID when new connection is made.
				_transactionId = 0;
			}

			token = token.AsNonNullToken(TimeSpan.FromSeconds(15));
			// The socket connect below receives no token, so this token only bounds the session
			// request that follows.
			token.Value.ThrowIfCancellationRequested();

			await TcpClient.ConnectAsync(IpAddress, Port).ConfigureAwait(false);

			// Sets _pollOK before the receiver starts, since the receiver loops only while the
			// socket reports connected.
			CheckTcpConnectionStatus();

			// Not awaited: the receiver runs on its own long-running task with the receiver token
			// passed as state. Its failures reach waiters through _pendingMessages and the
			// messenger, not this method.
			Task.Factory.StartNew(async argument =>
									{
										await TcpReceiverAsync((CancellationToken) argument).ConfigureAwait(false);
									}, _tcpReceiverTokenSource.Token, TaskCreationOptions.LongRunning);

			// _sessionId is zero until this reply arrives, and IsConnected stays false while it is
			// zero.
			var sessRequest = new SessionRequestNivis {NetworkId = NetworkId};
			var response = await WriteAndWaitForResponseAsync<IGSessionResponse>(dev : null, genericRequest : sessRequest, cancellationToken : token).ConfigureAwait(false);

			_sessionId = response.SessionId;

			// The first device list is awaited here, so its failure propagates to the caller;
			// later timer refreshes report failures through the messenger.
			await DeviceListTimerCallbackAsync().ConfigureAwait(false);
			UpdateTimer();
			OnPropertyChanged(nameof(IsConnected));
		}

		private void UpdateTimer()
		{
			// The timer is created on the first non-null period, with due time and period both
			// equal to that period. Later changes reschedule it, and a null period parks it with
			// -1 (infinite) without disposing it.
			if(DeviceListUpdatePeriod != null)
			{
				if(_timer == null)
				{
					// ReSharper disable once AsyncVoidLambda
					_timer = new Timer(
										async _ =>
										{
											try
											{
												await DeviceListTimerCallbackAsync().ConfigureAwait(false);
											}
											catch(Exception e)
											{
												// An exception escaping an async void lambda would
												// be raised on the thread pool, so it is passed to
												// the messenger instead.
												MessengerInstance.Send(e);
											}
										},
										null,
										DeviceListUpdatePeriod.Value,
										DeviceListUpdatePeriod.Value);
				}
				else
				{
					_timer.Change(DeviceListUpdatePeriod.Value, DeviceListUpdatePeriod.Value);
				}
			}
			else
			{
				_timer?.Change(-1, -1);
			}
		}


		private Task DeviceListTimerCallbackAsync()
		{
			return GetDeviceListAsync();
		}


		private async Task TcpReceiverAsync(CancellationToken token)
		{
			_logger.LogDebug("TCP Receiver started");
			IGsapMessage msg = null;
			try
			{
				// Stops when the socket disconnects, the receiver token is cancelled, or a read
				// throws.
				while(TcpClient.Connected)
				{
					token.ThrowIfCancellationRequested();
					try
					{
						msg = await TcpClient.ReadAsync(token).ConfigureAwait(continueOnCapturedContext: false);
					}
					catch(ObjectDisposedException) when(_isDisposing)
					{
						// An ObjectDisposedException while Dispose is running ends the loop
						// quietly; every other read error is rethrown to the outer catch.
						return;
					}
					catch(IsaException e)
					{
						_logger.LogInfo("Got {0} - Should consider handling of INVALID_LEASE and LEASE_EXPIRED", e.Message);
						throw;
					}
					catch(Exception e)
					{
						_logger.LogInfo("Got {0}", e.Message);
						throw;
					}
					_logger.LogInfo("<=={0}:{1}", msg.GetType().Name, msg);

					// Watchdog indications are dropped. An indication whose lease ID matches a
					// subscription with a callback goes to that callback, and one with no matching
					// subscription is logged and dropped. Everything else, including indications
					// whose subscription has no callback, is stored by transaction ID.
					if(msg is IGIndicationBase indication)
					{
						if(indication.IsWatchDogPacket)
						{
							continue;
						}
						ISubscription sub;
						lock(_subscriptionLeases)
						{
							sub = _subscriptionLeases.FirstOrDefault(x => x?.LeaseId == indication.LeaseId);
						}
						if(sub == null)
						{
							_logger.LogInfo("Got unexpected indication {0}.", indication);
							continue;
						}
						else if((sub.CallBack != null) & (!indication.IsWatchDogPacket))
						{
							sub.CallBack(indication);
							continue;
						}
					}
					// The indexer adds or overwrites, so a reply for a transaction nobody is
					// waiting on stays in the dictionary.
					_pendingMessages[msg.TransactionId] = msg;
				}
			}
			catch(Exception e)
			{
				if(!_isDisposing)
				{
					_logger.Log(eLogLevel.Error, $"Fatal error while receiving data from gateway: {e.Message}. Full error: {e}. Message: {msg}");
					// Every pending slot is replaced with a GsapException, so each waiter throws
					// CommunicationException on its next poll instead of running into its timeout.
					foreach(uint key in _pendingMessages.Keys.ToList())
					{
						_pendingMessages[key] = new GsapException(e);
					}
					MessengerInstance.Send(e);
				}
			}
			finally
			{
				var cancel = token.IsCancellationRequested ? "- Cancellation was requested" : "";
				_logger.LogInfo($"TCP Receiver stopped {cancel}");
			}
		}

		public override string ToString()
		{
			return $"{GwType} GW ({IpAddress}) with NID: {NetworkId}";
		}

		public bool IsConnected
		{
			// All three conditions must hold; _pollOK reflects the most recent
			// CheckTcpConnectionStatus call.
			get { return (TcpClient?.Connected ?? false) && _sessionId != 0 && _pollOK; }
		}

		public async Task<TOut> WriteAndWaitForResponseAsync<TOut>(IDevice dev, IGsapMessage genericRequest = null, CancellationToken? cancellationToken = null) where TOut : class, IGsapMessage
		{
			IGsapMessage request = await MakeAndSendMessageAsync(dev, genericRequest, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			// The reply is matched by the transaction ID stamped on the request that was actually
			// sent, not the one passed in.
			return await ReceiveAndHandleResponseAsync<TOut>(dev, cancellationToken, request).ConfigureAwait(false);
		}

		private readonly object _transactionIdLock = new object();

		/// <summary>
		/// Device-to-lease-ID caches for client-server and publisher leases, each guarded by
		/// locking the dictionary itself.
		/// </summary>
		readonly Dictionary<IDevice, uint> _csLeases = new Dictionary<IDevice, uint>();
		/// <summary>
		/// Read by the receiver to route indications by lease ID; every access locks this list.
		/// </summary>
		readonly List<ISubscription> _subscriptionLeases = new List<ISubscription>();
		readonly Dictionary<IDevice, uint> _publishLeases = new Dictionary<IDevice, uint>();

		private async Task<TOut> ReceiveAndHandleResponseAsync<TOut>(IDevice dev,
																	CancellationToken? cancellationToken,
																	IGsapMessage request) where TOut : class, IGsapMessage
		{
			// Polls the slot every 100 ms. A null value means nothing has arrived yet. With a null
			// token this loop has no time limit.
			while(true)
			{
				IGsapMessage msg;
				try
				{
					cancellationToken?.ThrowIfCancellationRequested();
					var getResult = _pendingMessages[request.TransactionId];
					if(getResult == null)
					{
						await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
					}
					else
					{
						// The message is removed before inspection. If it is not a TOut, it is
						// discarded and a null slot is re-added to keep waiting. For example, a
						// waiter for IGLeaseConfirm on transaction 7 that receives another type
						// for 7 logs it and keeps polling.
						var removeResult = _pendingMessages.TryRemove(request.TransactionId, out msg);
						if(!removeResult)
						{
							throw new Exception($"Failed to remove response for {request} from queue. Race condition?");
						}
						var exception = msg as GsapException;
						if(exception != null)
						{
							throw new CommunicationException($"Fatal error in gateway receiver task: {exception.Exception.Message}", exception.Exception);
						}
						var cast = msg as TOut;
						if(cast != null)
						{
							return cast;
						}
						_logger.LogDebug("<=={0} Got {1}, still waiting for an instance of {2}", dev?.DeviceTag.ToString() ?? "gw", msg.GetType(), typeof(TOut).Name);
						_pendingMessages.TryAdd(request.TransactionId, null);
					}
				}
				catch(OperationCanceledException)
				{
					// The slot is dropped, and both an explicit cancel and a token timeout surface
					// as TimeoutException.
					_pendingMessages.TryRemove(request.TransactionId, out _);
					throw new TimeoutException($"Timed out waiting for {typeof(TOut).Name} in response to {request}");
				}
			}
		}

		private async Task<IGsapMessage> MakeAndSendMessageAsync(IDevice dev, IGsapMessage genericRequest, CancellationToken? cancellationToken)
		{
			// The factory converts the generic request into the message form the gateway uses.
			var request = MsgFactory.Create(genericRequest);

			if(request is IGClientServerRequest csRequest)
			{
				// May send a lease request first, and that request takes an earlier transaction ID
				// than this one.
				await EnsureClientLeaseAsync(dev, csRequest, cancellationToken).ConfigureAwait(false);
			}

			request.SessionId = _sessionId;
			lock(_transactionIdLock)
			{
				// IDs run 1, 2, 3 after each connect; as a uint the counter wraps after its
				// maximum.
				request.TransactionId = ++_transactionId;
			}

			// Registered before the write, so the waiting loop's indexer read finds the key even
			// before any reply arrives.
			_pendingMessages[request.TransactionId] = null;

			_logger.LogInfo("==>{0} {1}:{2}", dev?.DeviceTag?.ToString() ?? "gw", request.GetType().Name, request);


			// This 60-second default limits only the write, not the wait for a reply.
			CancellationToken token = cancellationToken ?? new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
			CheckTcpConnectionStatus();
			await TcpClient.WriteAsync(request, token).ConfigureAwait(false);
			return request;
		}

		private void CheckTcpConnectionStatus()
		{
			_pollOK = TcpClient.Poll();
			OnPropertyChanged(nameof(IsConnected));
		}

		public async Task<ISubscription> SubscribeAsync([NotNull] IDevice dev, Action<IGIndicationBase> action, CancellationToken? cancellationToken = null)
		{
			if(dev == null)
			{
				throw new ArgumentNullException(nameof(dev));
			}
			// Lease requests repeat at once until the status is success or the token cancels. A
			// cancel during a request surfaces earlier as TimeoutException from the waiting loop.
			CancellationToken token = cancellationToken ?? new CancellationTokenSource(TimeSpan.FromMinutes(4)).Token;
			IGLeaseConfirm leaseResponse;
			do
			{
				var leaseRequest = new GLeaseRequest(dev, EnumGLeaseRequest.LeaseType.Subscriber, 0);
				leaseResponse = await WriteAndWaitForResponseAsync<IGLeaseConfirm>(dev : null, genericRequest : leaseRequest, cancellationToken : token).ConfigureAwait(false);
			} while(!token.IsCancellationRequested && leaseResponse.Status != eLeaseResponseStatus.SuccessNewleaseCreatedRenewedOrDeleted);
			if(token.IsCancellationRequested)
			{
				throw new TimeoutException("Timeout when trying to get Subscriber lease");
			}
			// Each call adds a new entry, so subscribing twice for one device leaves two
			// subscriptions.
			var subscription = new Subscription(leaseResponse.LeaseId, action, dev);
			lock(_subscriptionLeases)
			{
				_subscriptionLeases.Add(subscription);
			}
			return subscription;
		}

		public void Unsubscribe([NotNull] IDevice dev, CancellationToken? cancellationToken = null)
		{
			lock(_subscriptionLeases)
			{
				// Matches on the device's unique ID rendered as hex, and removes only the first
				// match. Nothing is sent to the gateway, and when no entry matches, nothing is
				// removed.
				var leaseResponseSubscription = _subscriptionLeases.Find(subscription => subscription?.Device.UniqueDeviceId.AsHexString("{1}") == dev.UniqueDeviceId.AsHexString("{1}"));
				_subscriptionLeases.Remove(leaseResponseSubscription);
			}
		}

		public async Task PublishAsync([NotNull] IDevice dev, IGIndicationBase indication, CancellationToken? cancellationToken = null)
		{
			try
			{
				await EnsurePublishLeaseAsync(dev, indication, cancellationToken).ConfigureAwait(false);
			}
			catch(Exception e)
			{
				// Timeouts are rethrown with the original exception text in the message; other
				// errors pass through unchanged.
				if(e is TimeoutException)
				{
					throw new TimeoutException($"Timeout waiting for publish lease. Exception: {e}");
				}
				throw;
			}
			// The indication is only sent; no reply is awaited.
			await MakeAndSendMessageAsync(dev, indication, cancellationToken).ConfigureAwait(false);
		}

		readonly ConcurrentDictionary<uint, IGsapMessage> _pendingMessages = new ConcurrentDictionary<uint, IGsapMessage>();
		readonly CancellationTokenSource _tcpReceiverTokenSource = new CancellationTokenSource();
		TimeSpan? _deviceListUpdatePeriod = TimeSpan.FromSeconds(10);
		uint _sessionId;
		uint _transactionId;
		protected IGsapMessageFactory MsgFactory;

		private async Task EnsureClientLeaseAsync([NotNull] IDevice device, IGClientServerRequest csRequest, CancellationToken? cancellationToken)
		{
			// The three-minute default applies only to obtaining the lease.
			CancellationToken token = cancellationToken ?? new CancellationTokenSource(TimeSpan.FromMinutes(3)).Token;
			if(device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			csRequest.LeaseId = await GetOrRequestLeaseId(device, _csLeases, EnumGLeaseRequest.LeaseType.Client, token);
		}

		private async Task EnsurePublishLeaseAsync([NotNull] IDevice device, IGIndicationBase indication, CancellationToken? cancellationToken)
		{
			CancellationToken token = cancellationToken ?? new CancellationTokenSource(TimeSpan.FromMinutes(3)).Token;
			if(device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			indication.LeaseId = await GetOrRequestLeaseId(device, _publishLeases, EnumGLeaseRequest.LeaseType.Publisher, token);
		}


		private async Task<uint> GetOrRequestLeaseId(IDevice device, Dictionary<IDevice, uint> container, EnumGLeaseRequest.LeaseType leaseType, CancellationToken token)
		{
			uint leaseId;
			// A cached lease ID is returned without contacting the gateway. The lock is not held
			// across the request, so concurrent first calls for one device each send a lease
			// request and the later result is cached.
			lock(container)
			{
				if(container.TryGetValue(device, out leaseId))
				{
					return leaseId;
				}
			}
			return await RequestLeaseAsync(device, leaseType, token);
		}


		private async Task<uint> RequestLeaseAsync(IDevice device, EnumGLeaseRequest.LeaseType leaseType, CancellationToken token)
		{
			// The cache written here is chosen from leaseType, independent of the container the
			// caller passed for lookup.
			Dictionary<IDevice, uint> container = GetLeaseContainer(leaseType);
			while(!token.IsCancellationRequested)
			{
				IGLeaseConfirm leaseResponse = await WriteAndWaitForResponseAsync<IGLeaseConfirm>(dev : null, genericRequest : new GLeaseRequest {LeaseType = leaseType, Device = device}, cancellationToken : token)
					.ConfigureAwait(false);
				if(leaseResponse.Status != eLeaseResponseStatus.SuccessNewleaseCreatedRenewedOrDeleted)
				{
					// A non-success status is retried every 20 seconds. A cancel during this delay
					// surfaces as TaskCanceledException rather than the TimeoutException below.
					await Task.Delay(TimeSpan.FromSeconds(20), token);
					continue;
				}
				lock(container)
				{
					container[device] = leaseResponse.LeaseId;
				}
				return leaseResponse.LeaseId;
			}
			throw new TimeoutException($"Did not receive {leaseType} Lease");
		}

		private Dictionary<IDevice, uint> GetLeaseContainer(EnumGLeaseRequest.LeaseType leaseType)
		{
			Dictionary<IDevice, uint> container;
			// Only publisher and client leases are cached; a subscriber lease type throws
			// ArgumentException.
			if(leaseType == EnumGLeaseRequest.LeaseType.Publisher)
			{
				container = _publishLeases;
			}
			else if(leaseType == EnumGLeaseRequest.LeaseType.Client)
			{
				container = _csLeases;
			}
			else
			{
				throw new ArgumentException($"{nameof(leaseType)} cannot be: {leaseType}");
			}
			return container;
		}

		public async Task<List<IDevice>> GetDeviceListAsync()
		{
			// A fresh 60-second source for each call is kept so Dispose can cancel the request in
			// flight. The same token bounds both the request and the count wait below.
			_ctsGetDeviceList = new CancellationTokenSource(TimeSpan.FromSeconds(60));
			var response = await WriteAndWaitForResponseAsync<IGListReportResponse>(dev : null, genericRequest : new GListReportRequest(), cancellationToken : _ctsGetDeviceList.Token).ConfigureAwait(false);
			Devices.SafeUIClear();
			foreach(var dev in response.DeviceList)
			{
				Devices.SafeUIAdd(dev);
			}
			// Waits in 200 ms steps until the collection count matches the response.
			while((Devices.Count != response.DeviceList.Count) & (!_ctsGetDeviceList.IsCancellationRequested))
			{
				await Task.Delay(200, _ctsGetDeviceList.Token);
			}
			if(Devices.Count != response.DeviceList.Count)
			{
				throw new Exception($"A possible race condition in GetDeviceListAsync. Expect {response.DeviceList.Count} devices, But {Devices.Count} is added to Device list");
			}
			return response.DeviceList;
		}

		public bool HasSubscription(IDevice device)
		{
			lock(_subscriptionLeases)
			{
				// Matches subscriptions by unique ID rendered as hex, the same key Unsubscribe
				// uses.
				return _subscriptionLeases.Any(subscription => subscription?.Device.UniqueDeviceId.AsHexString("{1}") == device.UniqueDeviceId.AsHexString("{1}"));
			}
		}

		public async Task RenewLeaseAsync(IDevice device, EnumGLeaseRequest.LeaseType type, CancellationToken token)
		{
			Dictionary<IDevice, uint> container = GetLeaseContainer(type);
			// The cached ID is dropped first so GetOrRequestLeaseId must ask the gateway; a
			// subscriber type throws before anything is removed.
			DeleteLease(device, container);
			await GetOrRequestLeaseId(device, container, type, token);
		}

		private static void DeleteLease(IDevice device, Dictionary<IDevice, uint> leaseContainer)
		{
			lock(leaseContainer)
			{
				leaseContainer.Remove(device);
			}
		}

		private CancellationTokenSource _ctsGetDeviceList;
		private Timer _timer;
		private readonly Logger _logger;
		bool _pollOK;
		private string _ipAddress;
		private bool _isDisposing = false;
		private bool _isDisposed = false;
		private static readonly object DeviceLockObj = new object();


		private ITcpClient TcpClient
		{
			get
			{
				if(_tcpClient == null)
				{
					// Resolved once through IoC with a new GUID key, and receives MsgFactory at
					// that moment only.
					_tcpClient = IoC.Get<ITcpClient>(Guid.NewGuid().ToString());
					_tcpClient.Factory = MsgFactory;
				}
				return _tcpClient;
			}
		}

		private ITcpClient _tcpClient;

		/// <summary>
		/// Resolved from IoC on each access rather than stored.
		/// </summary>
		private static IMessenger MessengerInstance => IoC.Get<IMessenger>();

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Dispose()
		{
			// A repeated call returns early. Setting _isDisposing makes ConnectAsync refuse and
			// lets the receiver treat ObjectDisposedException as a normal stop. _isDisposed is set
			// even if a step throws.
			if(_isDisposing)
			{
				return;
			}
			try
			{
				_logger.LogDebug($"Disposing({this})");
				_isDisposing = true;
				// The tokens are cancelled and the socket closed first, ending any pending read,
				// before the timer is stopped and disposed.
				_ctsGetDeviceList?.Cancel();
				_tcpReceiverTokenSource?.Cancel();
				_tcpClient?.Close();
				_tcpClient = null;
				try
				{ // Issue #1102 Suspecting Race Condition on the disposal of the timer.
					_timer?.Change(-1, -1);
					_timer?.Dispose();
					_timer = null;
				}
				catch(ObjectDisposedException)
				{
					_logger.LogDebug("Timer task is allready disposed.");
				}
			}
			finally
			{
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Carries a receiver failure through _pendingMessages in message form so waiters can
		/// rethrow it; it is never serialized, so AsBytes throws.
		/// </summary>
		private class GsapException : IGsapMessage
		{
			public Exception Exception { get; }

			public GsapException(Exception exception)
			{
				Exception = exception;
			}

			public byte Version { get; set; }
			public ServiceType ServiceType { get; } = ServiceType.ExceptionMessage;

			public uint SessionId { get; set; }
			public uint TransactionId { get; set; }
			public uint DataSize { get; }

			public List<byte> AsBytes()
			{
				throw new NotSupportedException();
			}
		}
	}
}
