/*
 * Represents a negative acknowledgement whose first payload byte is an error code for the given
 * object; any further bytes are shown as details.
 */
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortNackMessage : ServicePortMessage
    {
        /// <summary>
        /// Sets ObjectId on the default attribute. An empty payload throws NotSupportedException,
        /// so Data[0] exists when ErrorCode is built.
        /// </summary>
        public ServicePortNackMessage(eModuleId objectId, IEnumerable<byte> data)
            : base(data)
        {
            ObjectId = objectId;
            Operation = eServicePortOperation.Nack;
            if (Data.Count < 1)
                throw new System.NotSupportedException("Invalid nack message - did not contain any data!");
            ErrorCode = new ServicePortErrorCode(objectId, Data[0], null);
        }

        public ServicePortErrorCode ErrorCode { get; private set; }

        protected override string DataAsText
        {
            get
            {
                // Extra bytes after the code are shown both as hex and as ASCII text.
                if(Data.Count == 1)
                    return string.Format("ErrCode: {0}", ErrorCode);
                if(Data.Count > 1)
                    return string.Format("ErrCode: {0}. Details:[{1}], DetailsAsText:'{2}'",
                        ErrorCode, Data.Skip(1).AsHexString(), Data.Skip(1).AsAsciiText());
                return "";
            }
        }
    }
}
