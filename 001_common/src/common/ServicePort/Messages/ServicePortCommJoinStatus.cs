/*
 * Requests and decodes the join status: the request carries one zero byte, and the first payload
 * byte of the reply is read as an eGsap.JoinStatusNivis value. That value drives both the text
 * form and IsJoined.
 */
using System.Linq;
using common.Communication.GSAP;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortCommJoinStatus : ServicePortMessage
    {
        private static readonly ServicePortAttribute MyAttribute = ServicePortAttribute.Get("ATTRID_COMM_JOINSTATUS");

        /// <summary>
        /// The one-byte payload gives the JoinStatusNivis setter a byte at index 0 to overwrite;
        /// with an empty payload, List indexing in the setter throws.
        /// </summary>
        public ServicePortCommJoinStatus()
            : this(MyAttribute, eServicePortOperation.Read, new byte[]{0})
        {      
        }
        private ServicePortCommJoinStatus(ServicePortAttribute attribute, eServicePortOperation operation, System.Collections.Generic.IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }

        protected override string DataAsText
        {
            get
            {
                // An Ack reporting COMM_JOINSTATUS_ACK_NOT_SET, including one with an empty
                // payload, prints nothing. Otherwise the byte prints as two hex digits followed by
                // its enum name in parentheses.
                if (Operation == eServicePortOperation.Ack && JoinStatusNivis == eGsap.JoinStatusNivis.COMM_JOINSTATUS_ACK_NOT_SET)
                    return "";
                return "0x{0:X02}({1})".SafeStringFormat((byte) JoinStatusNivis, JoinStatusNivis);
            }
        }
        public eGsap.JoinStatusNivis JoinStatusNivis
        {
            get
            {
                // With no payload the status reads as COMM_JOINSTATUS_ACK_NOT_SET instead of
                // throwing.
                if (!Data.Any())
                    return eGsap.JoinStatusNivis.COMM_JOINSTATUS_ACK_NOT_SET;
                return (eGsap.JoinStatusNivis) Data[0];
            }
            set{Data[0] = (byte) value;}
        }

        public bool IsJoined
        {
            get
            {
                return (JoinStatusNivis == eGsap.JoinStatusNivis.SEC_CONFIRM_RESPONSE_SENT);
            }
        }

        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages)
        {
            knownMessages.Add(MyAttribute, (attr, op, payLoad) => new ServicePortCommJoinStatus(attr, op, payLoad));
        }
    }
}
