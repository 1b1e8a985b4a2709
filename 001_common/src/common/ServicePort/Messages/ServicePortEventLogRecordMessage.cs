/*
 * Requests one event-log record by index and decodes the reply. A read request carries the record
 * index as two bytes. Only an acknowledgement that carries a payload can be turned into an
 * eventlog_record_t, which is built from the whole payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortEventLogRecordMessage : ServicePortMessage
    {
        private ServicePortEventLogRecordMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }
        public ServicePortEventLogRecordMessage(ushort recordToRead)
            : this(ServicePortAttribute.EventLogEntry, eServicePortOperation.Read, recordToRead.AsBytes())
        {       
        }
        public ServicePortEventLogRecordMessage()
            : this(ServicePortAttribute.EventLogEntry, eServicePortOperation.Unkown, null)
        {        
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages)
        {
            knownMessages.Add(ServicePortAttribute.EventLogEntry, (attr, op, payLoad) => new ServicePortEventLogRecordMessage(attr, op, payLoad));
        }

        protected override string DataAsText
        {
            get
            {
                // Read requests show the index decoded from the first two payload bytes; other
                // operations fall back to the attribute's formatting.
                if(Operation == eServicePortOperation.Read)
                    return "RecordIx={0}".SafeStringFormat(Data.AsUint16(0, false));
                return base.DataAsText;
            }
        }

        public eventlog_record_t Entry
        {
            get
            {
                // Anything other than an acknowledgement with a payload throws
                // NotSupportedException, and the error includes the message's own text.
                if (Operation != eServicePortOperation.Ack || !Data.Any())
                    throw new NotSupportedException("Cannot extract eventlog record from {0}".SafeStringFormat(this));
                return new eventlog_record_t(Data);
            }
        }
    }
}
