/*
 * Maps gateway-neutral GSAP messages to their Nivis packet classes and maps received Nivis bytes
 * to the matching response or indication class. The class picks the class by the service-type
 * byte, and for client/server requests also by the ASL operation. Serialize appends a CRC-32C over
 * the data section, computed by the Crc32cGS helpers, whenever the message carries data.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Communication.GSAP.Util;
using common.Utilities;

namespace common.Communication.GSAP.MessageFactories
{
    public class GsapMessageFactoryNivis : GsapMessageFactoryBase
    {
        public override IGsapMessage Create(IGsapMessage genericMessage)
        {
            if (genericMessage == null)
            {
                throw new ArgumentNullException(nameof(genericMessage));
            }

            // Any service type without a case here falls through to the NotSupportedException
            // below.
            switch (genericMessage.ServiceType)
            {
                case eGsap.ServiceType.SessionRequest:
                    return new SessionRequestNivis((IGSessionRequest) genericMessage);
                case eGsap.ServiceType.DeviceListRequest:
                    // A device-list request carries no fields, so nothing is copied from the
                    // generic message.
                    return new GListReportRequestNivis();
                case eGsap.ServiceType.LeaseRequest:
                    return new GLeaseRequestNivis((IGLeaseRequest) genericMessage);
                case eGsap.ServiceType.ClientServerRequest:
                    // Only Read, Write and Execute have a case; any other operation reaches the
                    // break and then the exception. The cast throws InvalidCastException if the
                    // message does not implement IGClientServerRequest.
                    switch (((IGClientServerRequest) genericMessage).Operation)
                    {
                        case ISA100.Generic.aslServiceType.Read:
                            return new GClientServerReadRequestNivis((IGClientServerReadRequest)genericMessage);
                        case ISA100.Generic.aslServiceType.Write:
                            return new GClientServerWriteRequestNivis((IGClientServerWriteRequest)genericMessage);
                        case ISA100.Generic.aslServiceType.Execute:
                            return new GClientServerExecuteRequestNivis((IGClientServerExecuteRequest)genericMessage);
                    }

                    break;
            }

            throw new NotSupportedException($"Don't know how to create {genericMessage.GetType()}...");
        }


        public override IGsapMessage Create(List<byte> bytes)
        {
            // The bytes are not checked for null, and the list must be long enough to index
            // ServiceTypePosition. The type is read from that fixed offset before any class parses
            // the rest.
            var serviceType = (eGsap.ServiceType) bytes[GsapMessageNivis.ServiceTypePosition];
            switch (serviceType)
            {

                case eGsap.ServiceType.SessionResponse:
                        return new GSessionConfirmNivis(bytes);
                case eGsap.ServiceType.DeviceListResponse:
                        return new GListReportResponseNivis(bytes);               
                case eGsap.ServiceType.SubscribeResponse:
                        return new GSubscribeConfirmNivis(bytes);                
                case eGsap.ServiceType.WatchdogIndication:
                        return new GIndicationNivisWatchdog(bytes);
                case eGsap.ServiceType.PublishIndication:
                        return new GIndicationNivisPublish(bytes);
                case eGsap.ServiceType.LeaseResponse:
                    return new GLeaseResponseNivis(bytes);
                case eGsap.ServiceType.ClientServerResponse:
                    return new GClientServerConfirmNivis(bytes);

            }
            // The message includes the received bytes as hex so that an unknown frame can be
            // identified from the log.
            throw new NotSupportedException(
                $"Don't know how to deserialise serviceType: {serviceType}. " +
                $"Received bytes: {bytes.AsHexString("{1}", string.Empty)}. ...");
        }

        public override IGsapMessage CreateHeader(List<byte> bytes)
        {
            return new GsapMessageHeaderNivis(bytes);
        }

        /// <summary>
        /// The data CRC covers DataSize minus DataCrcLength bytes starting at HeaderSize, so
        /// DataSize counts the CRC trailer. For example, with a DataSize of 10 and a 4-byte
        /// trailer, it covers 6 bytes. With a DataSize of 0, no CRC is added.
        /// </summary>
        public override List<byte> Serialize(IGsapMessage message)
        {
            var serialized = message.AsBytes();
            if (message.DataSize > 0)
            {
                // This calls the overload that takes the already-serialized list, so it does not
                // call Serialize again.
                var crc = message.ComputeData(serialized);
                serialized.AddRangeN(crc);

            }


            return serialized;
        }

        public override int HeaderSize => GsapMessageNivis.HeaderSize;
    }
}
