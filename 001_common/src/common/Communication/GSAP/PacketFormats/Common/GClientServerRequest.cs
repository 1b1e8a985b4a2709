/*
 * Requests to read, write or execute on an object of a device. They share a base that fixes the
 * service type as client/server request, while each subclass reports its own operation. Read
 * requests name an attribute with optional indexes. Write and execute requests copy a payload into
 * their own list when constructed. DataSize is a plain settable value in every class here and is
 * never computed from the payload.
 */
using System.Collections.Generic;
using common.Communication.ISA100.Generic;
using common.Properties;

namespace common.Communication.GSAP.PacketFormats.Common
{
    public class GClientServerExecuteRequest : GClientServerRequestBase, IGClientServerExecuteRequest
    {
        public override aslServiceType Operation
        {
            get { return aslServiceType.Execute; }
        }

        public List<byte> RequestData { get; private set; }

        /// <summary>
        /// requestData may be null or omitted, which leaves an empty payload; otherwise its bytes
        /// are copied in order into a new list.
        /// </summary>
        public GClientServerExecuteRequest(ushort objectId, ushort methodId, IEnumerable<byte> requestData = null)
        {
            RequestData = new List<byte>();
            ObjectId = objectId;
            MethodId = methodId;
            if (requestData != null)
                RequestData.AddRange(requestData);
        }

        public ushort MethodId { get; set; }

        #region Overrides of GsapMessageBase

        public override uint DataSize { get; set; }
        #endregion
    }

    public class GClientServerReadRequest : GClientServerRequestBase, IGClientServerReadRequest
    {
        public override aslServiceType Operation
        {
            get { return aslServiceType.Read; }
        }

        public GClientServerReadRequest(ushort objectId, ushort attributeId)
        {
            ObjectId = objectId;
            AttributeId = attributeId;
        }

        public ushort AttributeId { get; set; }
        /// <summary>
        /// Index1 and Index2 stay null unless the caller sets them.
        /// </summary>
        public ushort? Index1 { get; set; }
        public ushort? Index2 { get; set; }


        #region Overrides of GsapMessageBase

        public override uint DataSize { get; set; }

        #endregion
    }

    /// <summary>
    /// Adds target fields to the message base; subclasses supply only Operation and DataSize.
    /// </summary>
    public abstract class GClientServerRequestBase : GsapMessageBase, IGClientServerRequest
    {
        public uint LeaseId { get; set; }
        public eGsap.EnumGLeaseRequest.LeaseType LeaseType { get; private set; }
        public IDevice Device { get; set; }
        public ushort ObjectId { get; set; }
        public abstract aslServiceType Operation { get; }

        public override eGsap.ServiceType ServiceType
        {
            get { return eGsap.ServiceType.ClientServerRequest; }
        }
    }

    public class GClientServerWriteRequest : GClientServerRequestBase, IGClientServerWriteRequest
    {
        public override aslServiceType Operation
        {
            get { return aslServiceType.Write; }
        }

        public List<byte> RequestData { get; private set; }

        /// <summary>
        /// Constructs a ClientServerWriteRequest
        /// </summary>
        /// <param name="objId"></param>
        /// <param name="attrId"></param>
        /// <param name="reqData">Data MUST NOT BE NULL</param>
        public GClientServerWriteRequest(ushort objId, ushort attrId, [NotNull] IEnumerable<byte> reqData)
        {
            // Null is rejected here, so the exception names the parameter instead of surfacing
            // later from AddRange.
            if (reqData == null) 
                throw new System.ArgumentNullException("reqData");
            RequestData = new List<byte>();
            ObjectId = objId;
            AttributeId = attrId;
            RequestData.AddRange(reqData);
        }

        public ushort AttributeId { get; set; }
        public ushort? Index1 { get; set; }

        #region Overrides of GsapMessageBase

        /// <summary>
        /// Not derived from RequestData; whoever builds the message must set it.
        /// </summary>
        public override uint DataSize { get; set; }
        #endregion
    }
}
