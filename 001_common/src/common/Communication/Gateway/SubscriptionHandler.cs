/*
 * Tracks one device's publish subscription on a gateway and exposes its latest decoded values to a
 * bound view. SubscribeAsync registers SubscriptionCallback with the gateway and starts a
 * one-second timer. Each incoming indication is stored, decoded through PublishPacketStructure,
 * appended to a per-device CSV file, and used to complete the waiter that WaitForUpdateAsync set
 * up. Gas readings, diagnostic flags and alarm state are computed on each read from the decoded
 * collection, so every decode raises a batch of PropertyChanged notifications. Stop unsubscribes
 * and closes the file; Dispose also disposes the timer and the gateway.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using common.Properties;
using common.Communication.DataFormat;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Utilities;
using GasDataFormat = common.Communication.DataFormat;

namespace common.Communication.Gateway {
  public class SubscriptionHandler : ISubscriptionHandlerView, INotifyPropertyChanged, ISubscriptionHandler, IDisposable, IAlarmRelevantDetails {
    readonly IDevice _device;
    readonly IGateway _gw;
    /// <summary>
    /// Last successfully decoded packet; until the first one arrives, the value getters below
    /// return null, an empty string or 0.
    /// </summary>
    protected ZalleNoDataFormatCollection Decoded;
    readonly Logger _logger;

    IGIndicationBase _publishMsg;


    /// <summary>
    /// Opened in the constructor through StartLogging and set to null by Stop, which is why every
    /// write uses null-conditional calls.
    /// </summary>
    StreamWriter _logStreamWriter;
    /// <summary>
    /// Waiter for the next indication; each WaitForUpdateAsync call replaces it and
    /// SubscriptionCallback completes it.
    /// </summary>
    TaskCompletionSource<IGIndicationBase> _indicationSource;

    string _joinStatus;
    Timer _updateClock;
    ISubscription _subscription;
    string _batteryLeft;
    readonly AlarmHandler _alarmHandler;

    public PublishPacketStructure PublishPacketStructure { get; set; }

    /// <summary>
    /// The log file is opened here, so a CSV file exists even if SubscribeAsync is never called;
    /// the alarm levels default to H 30 and HH 40.
    /// </summary>
    public SubscriptionHandler(IGateway gw, IDevice dev, double alarmLevelH = 30, double alarmLevelHh = 40, GsFolder folder = null) {
      if (gw == null) throw new ArgumentNullException(nameof(gw));
      if (dev == null) throw new ArgumentNullException(nameof(dev));

      // The logger must exist before StartLogging runs, because StartLogging logs through it.
      this._logger = new Logger($"{dev.DeviceTag}");
      this._gw = gw;
      this._device = dev;

      _gw.Devices.CollectionChanged += DevicesOnCollectionChanged;
      StartLogging(folder);
      _alarmHandler = new AlarmHandler(this, alarmLevelH, alarmLevelHh);

    }

    public GsFolder Folder { get; private set; }
    public bool IsStopped { get; private set; }

    public string SerialNumber { get; private set; }
    public DateTime? LastReceivedPacket { get; private set; }

    /// <summary>
    /// Falls back to 1 when no pressure transmitter is attached, so readings pass through
    /// unchanged.
    /// </summary>
    public float CompensationFactor => PressureTransmitter?.Factor ?? 1;

    /// <summary>
    /// For example, a value of 12.34 with factor 1 gives "12.3"; it is empty when there is no
    /// methane reading.
    /// </summary>
    public string PvMethaneString => PvMethane != null ? PvMethaneCompensated.ToString("F1", CultureInfo.InvariantCulture) : "";

    public float PvMethaneCompensated => PvMethane?.Value * CompensationFactor ?? 0;

    /// <summary>
    /// Returns null unless the publish structure has a methane entry; otherwise it picks the
    /// object's analog-input Value attribute and casts it.
    /// </summary>
    public GasDataFormat.PV.PvMethane PvMethane {
      get {
        if (Decoded == null || PublishPacketStructure == null) return null;
        return !PublishPacketStructure.Contains(new PvMethanePacketStructure())
          ? null
          : (GasDataFormat.PV.PvMethane) Decoded.PickSpecificType(eIsaZalleNoObjectIds.PvMethane, (ushort)eAnalogInputAttr.Value);
      }
    }

    public string PvPropaneString => PvPropane != null ? PvPropaneCompensated.ToString("F1", CultureInfo.InvariantCulture) : "";

    public float PvPropaneCompensated => PvPropane?.Value * CompensationFactor ?? 0;

    public GasDataFormat.PV.PvPropane PvPropane {
      get {
        if (Decoded == null || PublishPacketStructure == null) return null;
        return !PublishPacketStructure.Contains(new PvPropanePacketStructure()) ? null : (GasDataFormat.PV.PvPropane) Decoded.PickSpecificType(eIsaZalleNoObjectIds.PvPropane, (ushort)eAnalogInputAttr.Value);
      }
    }


    public bool HasSubscription => Subscription != null;

    public string BatteryLeft {
      get {
        return _batteryLeft;
      }
      set {
        if (value == _batteryLeft)
          return;
        _batteryLeft = value;
        OnPropertyChanged();
      }
    }

    public void UpdateAlarmLevels(double alarmLevelHh, double alarmLevelH) {
      _alarmHandler.UpdateAlarmLevels(alarmLevelHh, alarmLevelH);
    }


    /// <summary>
    /// The guard only skips assignments that repeat a non-null value, so assigning null over null
    /// still notifies HasSubscription.
    /// </summary>
    ISubscription Subscription {
      get => _subscription;
      set {
        if (_subscription != null && _subscription == value)
          return;
        _subscription = value;
        OnPropertyChanged(nameof(HasSubscription));
      }
    }

    public string MAC => _device.SerialNo.ToString();

    public GasDataFormat.PV.Pv PvGasPpm {
      get {
        if (!(PublishPacketStructure?.Contains(new PvGasPpmPacketStructure()) ?? false)) return null;
        return Decoded?.PickSpecificType<GasDataFormat.PV.PvGasPpm>();
      }
    }

    public string PvStatusMethaneString => PvMethane?.Status.ToString() ?? "";

    public string PvStatusPropaneString => PvPropane?.Status.ToString() ?? "";

    /// <summary>
    /// Whole seconds since the last packet, truncated (2.7 s gives 2), or -1 before any packet.
    /// </summary>
    public int TimeSinceLastUpdateInt => LastReceivedPacket == null ? -1 : (int) (DateTime.Now - LastReceivedPacket.Value).TotalSeconds;

    public string TimeSinceLastUpdate => LastReceivedPacket == null ? "" : TimeSinceLastUpdateInt.ToString("F0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Runs on a thread-pool timer thread, so these notifications are raised off the subscriber's
    /// thread.
    /// </summary>
    void ClockUpdateCallback(object state) {
      OnPropertyChanged(nameof(TimeSinceLastUpdate));
      OnPropertyChanged(nameof(AlarmState));
    }

    #region Diag Stuff

    public string DiagStatusAsText => DiagStatusObj != null ? $"{DiagStatusObj.RawAsText} ({DiagStatusObj.Diag:D})" : "";

    eWciDiagPlain DiagStatus => DiagStatusObj?.Diag ?? eWciDiagPlain.NULL;

    /// <summary>
    /// The cast only happens when the structure contains a diag entry; it picks the UAPMO object's
    /// DiagStatus attribute.
    /// </summary>
    WciDiagStatus DiagStatusObj => PublishPacketStructure != null && PublishPacketStructure.Contains(new DiagstatusPacketStructure())
      ? (WciDiagStatus) Decoded?.PickSpecificType(eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.DiagStatus)
      : null;

    /// <summary>
    /// Each flag tests its bit in DiagStatus, which falls back to eWciDiagPlain.NULL when no
    /// diagnostic data is available.
    /// </summary>
    public bool F => (DiagStatus & eWciDiagPlain.F) != 0;
    public bool C => (DiagStatus & eWciDiagPlain.C) != 0;
    public bool O => (DiagStatus & eWciDiagPlain.O) != 0;
    public bool M => (DiagStatus & eWciDiagPlain.M) != 0;
    public bool NotConnected => (DiagStatus & eWciDiagPlain.NO_SENSOR) != 0;
    public bool WarmUp => (DiagStatus & eWciDiagPlain.WARMUP) != 0;
    public bool EL => (DiagStatus & eWciDiagPlain.FAULTS_ELECTRONICS) != 0;
    public bool SEN => (DiagStatus & eWciDiagPlain.FAULTS_SENSOR) != 0;
    public bool CAL => (DiagStatus & eWciDiagPlain.INST_CALIB_PROB) != 0;
    public bool OoS => (DiagStatus & eWciDiagPlain.OUT_OF_SERVICE) != 0;
    public bool LIM => (DiagStatus & eWciDiagPlain.OUTSIDE_LIMITS) != 0;
    public bool ENV => (DiagStatus & eWciDiagPlain.ENVIRONMENTAL) != 0;
    public bool FP => (DiagStatus & eWciDiagPlain.FAULT_PREDICTION) != 0;
    public bool PowC => (DiagStatus & eWciDiagPlain.POWER_CRITICAL) != 0;
    public bool PowL => (DiagStatus & eWciDiagPlain.POWER_LOW) != 0;
    public bool SIM => (DiagStatus & eWciDiagPlain.SIMULATION_IS_ACTIVE) != 0;
    public bool OTH => (DiagStatus & eWciDiagPlain.OTHER_FAULTS) != 0;
    public bool OBF => (DiagStatus & eWciDiagPlain.OPTICAL_BEAM_FAULT) != 0;
    public bool DIRTY => (DiagStatus & eWciDiagPlain.DIRTY_OPTICS) != 0;
    #endregion

    public string JoinStatus {
      get {
        // On the first read, the value is seeded from the device's join text; if that text is
        // null, the next read tries again.
        return _joinStatus ?? (_joinStatus = _device?.JoinStatusText);
      }
      set {
        if (_joinStatus == value) return;
        _joinStatus = value;
        OnPropertyChanged();
      }
    }

    public IGIndicationBase PublishMsg {
      get {
        return _publishMsg;
      }
      set {
        if (_publishMsg == value) {
          return;
        }
        _publishMsg = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(PublishMsgAsString));
      }
    }

    public ZalleNoDataFormatCollection DecodedPacket {
      get {
        return Decoded;
      }
      // Decoded is assigned before the notifications, so listeners reading the computed values see
      // the new packet; the CSV row is written last.
      set {
        if (Decoded == value) {
          return;
        }
        Decoded = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(DecodedPacketAsString));
        _logger.LogInfo($"{_device.DeviceTag} <== {DecodedPacketAsString}");
        OnNewMessageDecoded();

        LogToFileAndConsole(Decoded.ToCsvString());
      }
    }

    /// <summary>
    /// The value properties are computed and have no setters of their own, so their change
    /// notifications must be raised here after each decode.
    /// </summary>
    void OnNewMessageDecoded() {
      OnPropertyChanged(nameof(PvMethaneString));
      OnPropertyChanged(nameof(PvPropaneString));
      OnPropertyChanged(nameof(PvStatusMethaneString));
      OnPropertyChanged(nameof(PvStatusPropaneString));
      OnPropertyChanged(nameof(PvGasPpm));
      OnPropertyChanged(nameof(DiagStatusAsText));
      OnPropertyChanged(nameof(TimeSinceLastUpdate));
      OnPropertyChanged(nameof(F));
      OnPropertyChanged(nameof(C));
      OnPropertyChanged(nameof(O));
      OnPropertyChanged(nameof(M));
      OnPropertyChanged(nameof(EL));
      OnPropertyChanged(nameof(SEN));
      OnPropertyChanged(nameof(CAL));
      OnPropertyChanged(nameof(OoS));
      OnPropertyChanged(nameof(LIM));
      OnPropertyChanged(nameof(ENV));
      OnPropertyChanged(nameof(FP));
      OnPropertyChanged(nameof(PowC));
      OnPropertyChanged(nameof(PowL));
      OnPropertyChanged(nameof(SIM));
      OnPropertyChanged(nameof(OTH));
      OnPropertyChanged(nameof(OBF));
      OnPropertyChanged(nameof(DIRTY));
      OnPropertyChanged(nameof(NotConnected));
      OnPropertyChanged(nameof(WarmUp));
      OnPropertyChanged(nameof(AlarmState));
    }

    /// <summary>
    /// Evaluated on every read; the one-second timer re-raises it, so elapsed-time-based alarms
    /// refresh without new packets.
    /// </summary>
    public eAlarmState AlarmState => this._alarmHandler.CheckForAlarm();

    public IPressureTransmitter PressureTransmitter { get; set; }

    public string PublishMsgAsString => _publishMsg?.ToString();

    public string DecodedPacketAsString => Decoded?.ToString();

    public string TagName => _device?.DeviceTag?.ToString();

    #region Event handling
    /// <summary>
    /// Only Add and Replace are handled, and only the first new item is checked; on a tag match,
    /// identity bindings refresh and the join text is copied through the setter.
    /// </summary>
    void DevicesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      if (e.Action == NotifyCollectionChangedAction.Replace | e.Action == NotifyCollectionChangedAction.Add) {
        var dev = (IDevice) e.NewItems[0];
        if (dev.DeviceTag == TagName) {
          OnPropertyChanged(nameof(TagName));
          OnPropertyChanged(nameof(SerialNumber));
          OnPropertyChanged(nameof(MAC));
          OnPropertyChanged(nameof(JoinStatus));
          JoinStatus = dev.JoinStatusText;
        }
      }
    }


    #endregion


    #region Subscribe

    /// <summary>
    /// When a subscription already exists, this returns at once and the given packetStructure is
    /// not applied; the default token cancels after five minutes.
    /// </summary>
    public async Task GetOrCreateSubscriptionAsync(PublishPacketStructure packetStructure, CancellationToken? token = null) {
      var ct = token ?? new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;
      if (HasSubscription) {
        return;
      }

      await SubscribeAsync(packetStructure, ct);
    }

    public async Task SubscribeAsync(PublishPacketStructure packetStructure, CancellationToken? token = null) {
      IsStopped = false;
      var ct = token ?? new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;
      // The structure is set before subscribing so that callbacks arriving right away can decode.
      PublishPacketStructure = packetStructure;
      try {
        // A cancelled wait surfaces to callers as TimeoutException rather than
        // OperationCanceledException.
        this.Subscription = await _gw.SubscribeAsync(_device, SubscriptionCallback, ct).ConfigureAwait(false);
        _updateClock = new Timer(ClockUpdateCallback, null, TimeSpan.FromSeconds(0), TimeSpan.FromMilliseconds(1000));

      } catch (OperationCanceledException) {
        throw new TimeoutException("SubscribeAsync timeout waiting for subscription");
      }
    }


    /// <summary>
    /// Only the most recent caller is woken by the callback, because an earlier unfinished waiter
    /// is only logged here and then replaced.
    /// </summary>
    public async Task<IGIndicationBase> WaitForUpdateAsync(CancellationToken ct) {
      try {
        if (this._indicationSource?.Task?.IsCompleted == false) {
          _logger.LogDebug($"Previous task is not completed, it is in state {_indicationSource?.Task.Status} {_indicationSource.Task?.Exception}");
        }

        // The local copy keeps the cancellation callback bound to this call's source, even if a
        // later call replaces the field.
        var indicationSource = _indicationSource =
          new TaskCompletionSource<IGIndicationBase>();
        using (ct.Register(() => {
          indicationSource.SetCanceledEx(_logger);
          _logger.LogDebug($"Callback for Cancellation token in state {indicationSource.Task.Status}");
        }, false)) {
          this.PublishMsg = await indicationSource.Task.ConfigureAwait(false);
        }
        // Returns the field, which the callback may already have overwritten with a newer packet.
        return PublishMsg;
      } catch (OperationCanceledException) {
        throw new TimeoutException("WaitForUpdateAsync waiting for value");
      }
    }

    /// <summary>
    ///Waits for one publish message and returns it decoded
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<ZalleNoDataFormatCollection> WaitForUpdateDecodedAsync(CancellationToken ct) {
      // SubscriptionCallback sets DecodedPacket before completing the waiter, so the collection
      // returned matches the awaited packet unless another packet arrives in between.
      await WaitForUpdateAsync(ct).ConfigureAwait(false);
      return DecodedPacket;
    }

    #endregion



    /// <summary>
    /// Waits for update from gateway where obj id, attribute equals defined values in parameters
    /// </summary>
    /// <param name="objectId"></param>
    /// <param name="attr"></param>
    /// <param name="token"></param>
    /// <returns>Null if failed</returns>
    public async Task<GasDataFormat.IZalleNoDataFormat> WaitForSpecificTypeAsync(eIsaZalleNoObjectIds objectId, ushort attr, CancellationToken token) {

      // Fails immediately when the object id is absent from the structure, since no decoded packet
      // could then contain it.
      if (!PublishPacketStructure.Exists(o => o.Obj == objectId)) {
        var str =
          $"The requested datatype (ObjId {objectId}) is not in the publishStructure ({string.Join(",", PublishPacketStructure.Select(o => o.Obj))})- Please update the concentrator";
        LogToFileAndConsole(str, eLogLevel.Warn);
        throw new CommunicationException(str);
      }

      // Keeps taking packets until one holds the requested object and attribute; cancellation
      // during a wait comes out of WaitForUpdateAsync as TimeoutException.
      while (!token.IsCancellationRequested) {
        await WaitForUpdateAsync(token).ConfigureAwait(false);
        var temp = DecodedPacket.PickSpecificType(objectId, attr);
        if (temp != null)
          return temp;
      }

      // Reached only when the token is already cancelled at the loop check.
      throw new CommunicationException($"Failed to get specific type WaitForSpecificTypeAsync. DataType: {typeof(GasDataFormat.ZalleNoDataFormat)}");
    }

    /// <summary>
    /// The file goes under {folder}/PublishData/{gateway IP}/ and is named with a timestamp down to
    /// seconds plus the tag; with FileMode.CreateNew, File.Open throws if that name already exists.
    /// </summary>
    void StartLogging(GsFolder folder) {
      if (folder == null)
        folder = GsFolder.CreateWithDefault();
      _logger.LogDebug($"Start logging for {_device.DeviceTag} on {_gw.IpAddress} in {folder}");
      var path = GsFolder.Create($"{folder}/PublishData/{_gw.IpAddress}");
      var path2 = $"{path}/{DateTime.Now:yyyy_MM_dd_HHmm_ss}_{TagName.SafePathFormat()}.csv";

      Folder = folder;
      // FileShare.Read lets other readers open the file while this writer holds it.
      this._logStreamWriter = new ZalleNoDataformatStreamWriter(File.Open(path2, FileMode.CreateNew, FileAccess.Write, FileShare.Read));
    }

    /// <summary>
    /// Packets are ignored once the subscription is cleared or when no structure is set.
    /// </summary>
    void SubscriptionCallback(IGIndicationBase obj) {

      if (!this.HasSubscription || PublishPacketStructure == null)
        return;

      // Stamped before decoding, so even an invalid packet resets the elapsed time.
      LastReceivedPacket = DateTime.Now;

      this.PublishMsg = obj;
      try {
        DecodedPacket = PublishPacketStructure.Decode(PublishMsg);
      } catch (Exception x) {
        // Null or out-of-range argument errors from decoding mark a malformed packet, which is
        // dropped without waking the waiter; any other exception propagates to the gateway's
        // caller.
        if (x is ArgumentNullException || x is ArgumentOutOfRangeException) {
          _logger.LogInfo("Publish packet is not a valid packet. Will wait for a new packet.");
          return;
        } else {
          throw;
        }
      }

      // The result is null when no waiter was ever created, and false when the current waiter has
      // already finished, for example after a cancellation.
      var temp = _indicationSource?.TrySetResult(PublishMsg);
      if (temp.HasValue && temp.Value == false) {
        _logger.LogDebug($"Indication source task status is {_indicationSource.Task.Status} - Not Able to set result for Indication {obj}");
        _indicationSource?.TrySetCanceled();
      }
    }

    /// <summary>
    /// Flushing after each line keeps the CSV file current for readers while it stays open.
    /// </summary>
    void LogToFileAndConsole(string str, eLogLevel logLevel = eLogLevel.Debug) {
      _logger.Log(logLevel, str);
      _logStreamWriter?.WriteLine(str);
      _logStreamWriter?.Flush();
    }

    /// <summary>
    /// The timer is disposed first so no tick fires during teardown; this handler also disposes the
    /// gateway it was given.
    /// </summary>
    public void Dispose() {
      _updateClock?.Dispose();
      Stop();
      _gw?.Dispose();
    }

    /// <summary>
    /// IsStopped is set before cleanup, so a repeated call returns early even if an earlier cleanup
    /// threw partway.
    /// </summary>
    public void Stop() {
      if (IsStopped) {
        _logger.LogDebug($"{TagName} is already stopped");
        return;
      }

      try {
        IsStopped = true;
        _gw.Unsubscribe(_device);
        _logStreamWriter?.Flush();
        _logStreamWriter?.Close();
        _logStreamWriter?.Dispose();
        _logStreamWriter = null;
      } catch (ObjectDisposedException) {
        _logger.LogDebug("logStreamWriter allready closed");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    void OnPropertyChanged([CallerMemberName] string propertyName = null) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
