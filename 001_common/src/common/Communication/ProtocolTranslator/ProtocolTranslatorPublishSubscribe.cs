using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat;
using common.Communication.Gateway;
using common.Communication.GSAP;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Interfaces;
using common.Communication.Profisafe.Message;
using common.Communication.ProtocolTranslator.PacketFormats;
using common.Utilities;
using CustomObject = common.Communication.ISA100.Gs01Specific.Objects.ISA100_GS_CUSTOM_OBJECT;

namespace common.Communication.ProtocolTranslator
{
    /// <summary>
    /// The black channel of a PROFIsafe host over an ISA100 gateway. The host's message goes to the device as a
    /// protocol-translator request (<see cref="PtPublishPacketRequest"/>) written to the custom object's
    /// GS_CUSTOM_PROFI_REQUEST attribute; the device answers in its publications, whose safety item (custom object,
    /// attribute 2 with a float or 4 with an integer gas value) holds a <see cref="PtPublishPacketResponse"/> with the
    /// device's message.
    /// </summary>
    public class ProtocolTranslatorPublishSubscribe : IPsChannel
    {
        private readonly Logger _log = new Logger("PtPubSub");
        private IGateway _gateway;
        private IDevice _device;
        private ISubscriptionHandler _subscription;
        private PtPublishPacketRequest _latest;
        /// <summary>
        /// Incremented for each new message. As a byte it wraps from 255 to 0 in the default
        /// unchecked context.
        /// </summary>
        private byte _ptmId;

        public bool IsConnected { get; private set; }

        public async Task ConnectAsync(IGateway gateway, IDevice device, CancellationToken ct)
        {
            _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
            _device = device ?? throw new ArgumentNullException(nameof(device));
            // IsConnected becomes true only after the subscription succeeds.
            _subscription = await gateway.ReadStructureAndSubscribeAsync(device, ct: ct).ConfigureAwait(false);
            IsConnected = true;
        }

        /// <summary>
        /// Writes the message to the device, then returns the device's message from its next publication.
        /// </summary>
        public async Task<IProfisafeMessage> SendAndWaitForResponseAsync(IProfisafeMessage msg, CancellationToken ct)
        {
            // Each new message gets a new id; RepeatLatest sends the same request again with the
            // same id.
            Update(msg.AsBytes().ToArray());
            await WriteLatestAsync(ct).ConfigureAwait(false);
            return await ReceiveAsync(ct).ConfigureAwait(false);
        }

        public void UpdateAndSend(byte[] message)
        {
            Update(message);
            // Fire and forget: no token, and a failure only produces a log warning.
            Send(null);
        }

        public void RepeatLatest(CancellationToken token)
        {
            Send(token);
        }

        public void Stop()
        {
            IsConnected = false;
            _subscription?.Stop();
        }

        public async Task<IProfisafeMessage> ReceiveAsync(CancellationToken ct)
        {
            var packet = (PtPacketBase)await _subscription
                .WaitForSpecificTypeAsync(eIsaZalleNoObjectIds.Custom, (ushort)eCustomAttr.PsResponseFloat, ct)
                .ConfigureAwait(false);
            return new ProfiSafeDeviceMessage(packet.Data);
        }

        /// <summary>
        /// Makes the device publish its safety item with the gas value in the given format, writing the default publish
        /// structure for that format to the concentrator if the subscribed structure has another one.
        /// </summary>
        public async Task EnsureDataValueTypeAsync(IPar.eGasValueFormat requestedGasValueFormat)
        {
            // No write happens when the subscribed structure already contains the safety item for
            // the requested format.
            if (_subscription.PublishPacketStructure.Contains(new SafeUplinkPacketStructure(requestedGasValueFormat)))
            {
                return;
            }
            var structure = PublishPacketStructure.Default(requestedGasValueFormat);
            _log.LogInfo($"{_device.DeviceTag} publishes {_subscription.PublishPacketStructure} - writing {structure}");
            var response = await _gateway.WriteAttributeToDeviceAsync(_device, (ushort)eIsaZalleNoObjectIds.Concentrator, (ushort)eConcentratorAttr.ObjectAttributeIndexAndSize, structure.AsBytes()).ConfigureAwait(false);
            if ((eGsap.eResponseStatusCode)response.Status != eGsap.eResponseStatusCode.SUCCESS)
            {
                throw new CommunicationException($"Failed to write the publish structure {structure}. Response was {response}");
            }
            // The subscription's structure is updated only after a successful write, so the next
            // call returns early.
            _subscription.PublishPacketStructure = structure;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Update(byte[] pdu)
        {
            _latest = new PtPublishPacketRequest(++_ptmId, pdu);
        }

        private void Send(CancellationToken? token)
        {
            WriteLatestAsync(token).ContinueWith(t => _log.LogWarning($"Sending {_latest} failed: {t.Exception}"),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// A request the device does not take counts as a lost message: the device keeps publishing its former answer,
        /// which the host driver handles as it handles any repeated or missing answer.
        /// </summary>
        private async Task WriteLatestAsync(CancellationToken? token)
        {
            // _latest is copied first so that an Update during the await does not change which
            // request is logged.
            var request = _latest;
            var response = await _gateway.WriteAttributeToDeviceAsync(_device, CustomObject.Id,
                CustomObject.Attributes.GS_CUSTOM_PROFI_REQUEST.Id, request.AsBytes(), token).ConfigureAwait(false);
            if ((eGsap.eResponseStatusCode)response.Status != eGsap.eResponseStatusCode.SUCCESS)
            {
                _log.LogWarning($"{_device.DeviceTag} did not take {request}: {response}");
            }
        }
    }
}
