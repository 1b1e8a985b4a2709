using System;
using System.Collections.Generic;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public abstract class GClientServerRequestYokogawaBase : GsapMessageYokogawa, IGClientServerRequest
    {
        protected GClientServerRequestYokogawaBase()
        {
            BypassCache = 0;
            DataType = 0;
        }

        public abstract ushort ObjectId { get; set; }

        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.ClientServerRequest;

        public override uint DataSize { get; set; }

        public uint LeaseId { get; set; }
        public byte BypassCache { get; set; }
        public byte DataType { get; set; }

        /// <summary>
        /// Formatted complaint with the gateway specification
        /// </summary>
        public virtual List<byte> GSRequestData { get; set; }

        /// <summary>
        /// As per the spec, you can embed ISA apdu's within GClientServerRequest message. GSAP supports reads, writes and executes from publish messages
        /// GSRequestData contains the formatted apdu in byte form. We keep a separate store here  containing the IsaAPDU we inserted into the GClientServerRequest message, in decoded form, as and when we need.
        /// I couldn't resist naming this variable GSRequestDataApdu...
        /// </summary>
        public IsaAPDU GSRequestDataApdu { get; set; }

        /// <summary>
        /// Does replicating the Operation value demand? any specific behaviour 
        /// </summary>
        public virtual aslServiceType Operation
        {
            // Reads and writes go straight through to GSRequestDataApdu, so it must be assigned
            // before Operation is used.
            get { return GSRequestDataApdu.Adr.ServiceType; }
            set { GSRequestDataApdu.Adr.ServiceType = value; }
        }

        public eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; }
        public IDevice Device { get; set; }

        public void SetLength()
        {
            // 4 bytes of LeaseId, 1 of BypassCache and 1 of DataType, plus the request data; 10
            // data bytes give 16. Call after GSRequestData is set.
            DataSize = (uint) (4 + 1 + 1 + GSRequestData.Count);
        }

        public override List<byte> AsBytes()
        {
            {
                // Fields are appended in the order SetLength counts them, after the base header.
                List<byte> lst = base.AsBytes();
                lst.AddRangeN(LeaseId);
                lst.AddRangeN(BypassCache);
                lst.AddRangeN(DataType);
                lst.AddRange(GSRequestData);
               
                return lst;
            }
        }

        public override string ToString()
        {
            // Operation is read here, so GSRequestDataApdu must be set before calling this.
            return $"CSRequest,Device: {Device}, Operation: {Operation},  ObjectId: {ObjectId}," +
                   $"  GSRequestDataApdu: {GSRequestDataApdu}";
        }
    }
}
