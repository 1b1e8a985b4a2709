/*
 * Represents a Yokogawa client/server response: a header, one status byte, then any APDU bytes.
 * The parsing constructor splits the received bytes into Status and RawData. When Status is
 * SUCCESS, GsResponseData decodes RawData into a read or execute response. AsBytes rebuilds the
 * frame in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public class GClientServerResponseYokogawa : GsapMessageYokogawa, IGClientServerReadOrExecuteResponse
    {
        public byte Status { get; set; } = 0xff; // Needs to be initialised as it's used in formatting to String regardlesss
        
        public GClientServerResponseYokogawa()
        {
        }

        public GClientServerResponseYokogawa(List<byte> bytes) : base(bytes)
        {
            // Parsing starts after the fixed header, which the base constructor has already
            // consumed.
            int i = GsapMessageYokogawa.HeaderSize;
            Status = bytes[i++];
            // DataSize counts the status byte, so the payload is DataSize minus 1 bytes. For
            // example, a DataSize of 5 gives a status byte plus 4 payload bytes. A DataSize of 0
            // gives Take(-1), which yields an empty list, and Take stops early if fewer bytes
            // remain.
            RawData =  bytes.Skip(i).Take((int)DataSize-1).ToList();
        }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.ClientServerResponse;

        public override string ToString()
        {
            // With the default 0xFF status, the cast has no name and prints 255. GsResponseData
            // here decodes RawData on success.
            return $"{(eGsap.eResponseStatusCode)Status}, ClientServer, SessId:{SessionId}, TrxId:{TransactionId}" +
                   $", Data:{ GsResponseData}";
        }

        [common.Communication.GSAP.PacketFormats.Nivis.DataSize]
        public override uint DataSize { get; set; }
        // Only exists if Status == success
        public IGsResponseData GsResponseData
        {
            get
            {
                // Any non-success status hides the payload, even if RawData holds bytes.
                if (Status != (byte)eGsap.eResponseStatusCode.SUCCESS) return null;
                return ReadResponse;
            }
        }
        public List<byte> RawData { get; set; }


        public bool DeviceNotAccessibleCacheBypassed
        {
            get { return Status ==  ( byte )eGsap.eResponseStatusCode.DEVICE_NOT_ACCESSIBLE_CACHE_BYPASSED; }
        }
        public bool LeaseIsNotValid
        {
            get { return Status == (byte)eGsap.eResponseStatusCode.INVALID_LEASE; }
        }

        public IGsResponseDataExecuteOrRead ReadResponse
        {
            get
            {
                // A write response carries no payload, so an empty or absent RawData gives null
                // instead of a decode.
                if (RawData==null||RawData.Count == 0)
                {
                    return null;
                }
                else
                {
                    // The cast throws InvalidCastException if Decode returns any other APDU type.
                    return (IsaApduReadOrWriteResponse) IsaAPDU.Decode(RawData);
                }
            }
        }

        /// <summary>
        /// DataSize is not recomputed here, so it must already equal 1 plus the payload length for
        /// the header to match the bytes that follow.
        /// </summary>
        public override List<byte> AsBytes()
        {
            
            List<byte> lst = base.AsBytes();
            lst.Add(Status);
            if (RawData!=null) // It's a write response so no payload
                lst.AddRange(RawData);

            return lst;
        }
    }
}
