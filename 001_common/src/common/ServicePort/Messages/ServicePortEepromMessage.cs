/*
 * Builds EEPROM page reads and writes and exposes the returned bytes. A request payload is the
 * page, then the offset, and for a write a length byte followed by the data. Whether the data
 * argument is null alone decides between read and write.
 */
using System.Collections.Generic;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortEepromMessage : ServicePortMessage
    {
        private static readonly ServicePortAttribute MyAttribute = ServicePortAttribute.Get("SERVICEPORT_ATTRID_EEPROM_ACCESS");
        /// <summary>
        /// A null offset is sent as 0. For example, page P with offset 4 and data {0xAA, 0xBB}
        /// gives the payload P, 04, 02, AA, BB.
        /// </summary>
        public ServicePortEepromMessage(eEepromPages page, uint8_t offset = null, IEnumerable<uint8_t> data = null) : base(MyAttribute)
        {
            Operation = data == null ? eServicePortOperation.Read : eServicePortOperation.Write;
            Data.Add((byte) page);
            Data.Add(offset == null ? (byte)0 : (byte)offset);
            if (Operation == eServicePortOperation.Write)
            {
                if (data == null)
                {
                    Data.Add((byte)0);
                }
                else
                {
                    var arr = data as uint8_t[] ?? data.ToArray();
                    Data.Add((byte)arr.Count());
                    Data.AddRange(arr.Select(ui8=>(byte)ui8));
                }
            }
        }

        public IList<byte> EepromData
        {
            get { 
                // An acknowledgement's payload is returned whole. For requests the page and offset
                // bytes are skipped, so a write's result still starts with its length byte.
                if (Operation == eServicePortOperation.Ack)
                    return Data.ToList(); 
                return Data.Skip(2).ToList();
            }
        }

        private ServicePortEepromMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }

        protected override string DataAsText
        {
            get
            {
                switch (Operation)
                {
                    // Acknowledgements print as hex; other operations use the attribute's own
                    // formatting.
                    case eServicePortOperation.Ack:
                        return "Data:{0}".SafeStringFormat(Data.AsHexString());
                    default:
                        return base.DataAsText;
                }
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary dict)
        {
            dict.Add(MyAttribute, (attr, op, payLoad) => new ServicePortEepromMessage(attr, op, payLoad));
        }
    }
}
