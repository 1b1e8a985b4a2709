/*
 * Maps gateway-neutral GSAP messages to their Yokogawa packet classes and maps received Yokogawa
 * bytes to the matching response class, switching on the service-type byte. The base Serialize is
 * not overridden, so Yokogawa messages go out as their plain AsBytes output with no appended CRC.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Yokogawa;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.MessageFactories
{
    public class GsapMessageFactoryYokogawa : GsapMessageFactoryBase
    {
        public override int HeaderSize => GsapMessageYokogawa.HeaderSize;

        /// <summary>
        /// Unlike the Nivis factory, this has no Execute case, so an execute request throws
        /// NotSupportedException.
        /// </summary>
        public override IGsapMessage Create([NotNull] IGsapMessage genericMessage)
        {
            if (genericMessage == null)
            {
                throw new ArgumentNullException(nameof(genericMessage));
            }

            switch (genericMessage.ServiceType)
            {
                case eGsap.ServiceType.SessionRequest:
                   // Nothing is copied from the generic session request.
                   return new SessionRequestYoko();              
                case eGsap.ServiceType.DeviceListRequest:
                    return new GListReportRequestYoko(); 
                case eGsap.ServiceType.LeaseRequest:
                    return new GLeaseRequestYokogawa((IGLeaseRequest) genericMessage);
                case eGsap.ServiceType.ClientServerRequest:
                    switch (((IGClientServerRequest)genericMessage).Operation)
                    {
                        case ISA100.Generic.aslServiceType.Read:
                            return new GClientServerReadRequestYokogawa((IGClientServerReadRequest)genericMessage);
                        case ISA100.Generic.aslServiceType.Write:
                            return new GClientServerWriteRequestYokogawa((IGClientServerWriteRequest) genericMessage);                      
                    }
                    break;
                case eGsap.ServiceType.PublishRequest:
                    // The cast throws InvalidCastException unless the generic message implements
                    // IGIndicationBase.
                    return new GPublishRequestYokogawa((IGIndicationBase)genericMessage);

            }
            throw  new NotSupportedException($"Don't know how to create {genericMessage.GetType()}...");
        }


        public override IGsapMessage Create(List<byte> bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            // The type is read from the Yokogawa header's fixed service-type offset, so the list
            // must be at least that long.
            var serviceType = (eGsap.ServiceType)bytes[GsapMessageYokogawa.ServiceTypePosition];
            switch (serviceType)
            {
                case eGsap.ServiceType.SessionResponse:
                    return new GSessionResponseYokogawa(bytes);

                case eGsap.ServiceType.DeviceListResponse:
                    return new GListReportResponseYokogawa(bytes);


                case eGsap.ServiceType.LeaseResponse:
                    return new GLeaseResponseYokogawa(bytes);

                // This is actually the "response" to the "Publish Request"... choosing to hide the ugliness in here instead of spilling throughout the app.
                case eGsap.ServiceType.PublishRequest:  
                    return new GPublishRequestYokogawa(bytes);

                case eGsap.ServiceType.ClientServerResponse:
                    return new GClientServerResponseYokogawa(bytes);

            }

            // Unlike the Nivis factory, this message does not include the received bytes.
            throw new NotSupportedException($"Don't know how to deserialise serviceType: {serviceType}...");
        }

        public override IGsapMessage CreateHeader(List<byte> bytes)
        {
            return new GsapMessageHeaderYoko(bytes);
        }
    }
}
