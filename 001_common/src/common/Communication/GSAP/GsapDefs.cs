/*
 * Holds the port numbers, service-type codes, status codes and byte-backed enumerations that the
 * gateway message factories and packet classes use when reading and writing raw GSAP bytes. The
 * factories cast the byte at a message's service-type position to ServiceType to pick a packet
 * class. Device classes cast their join-status byte to the Nivis or Yokogawa join enumeration.
 * Response classes compare their status byte with eResponseStatusCode. The nested types inside
 * eGsap only group names, and eGsap itself holds no state.
 */
namespace common.Communication.GSAP
{
    /// <summary>
    /// Gateway specific access protocol
    /// </summary>
    public class eGsap
    {
        /// <summary>
        /// Port used to comunicate with Nivis gateway
        /// </summary>
        public const int PortNivis = 4900;

        /// <summary>
        /// Port used to comunicate with Yokogawa gateway
        /// </summary>
        public const int PortYokogawa = 4901;

        public class RemoveThisClass
        {
            public struct IsaRequest
            {
                /// <summary>
                /// PUBLISH_CMDRSP_TEMPLATE_ID 0x041555
                /// </summary>
                public const byte Sco = 0x55;
            }
        }

        /// <summary>
        /// Struct used only as a scope for LeaseType, so callers write
        /// eGsap.EnumGLeaseRequest.LeaseType.
        /// </summary>
        public struct EnumGLeaseRequest
        {
            /// <summary>
            /// Byte-backed so that a lease type fits in a single message byte.
            /// </summary>
            public enum LeaseType : byte
            {
                Client = 0x00,
                Server = 0x01,
                Publisher = 0x02,
                Subscriber = 0x03,
                BulkTransferClient = 0x04,
                BulkTransferServer = 0x05,
                AlertSubsription = 0x06
            }
        }

        /// <summary>
        /// Enumeration for join status.
        /// </summary>
        public enum JoinStatusNivis : byte
        {
            /// <summary>
            /// The values are not contiguous: 0x00–0x03 and 0x0C–0x13 have no name, so casting such
            /// a byte and calling ToString gives the number, for example 0x10 prints as 16.
            /// </summary>
            SEC_JOIN_REQUEST_RECEIVED = 0x04,
            SEC_JOIN_RESPONSE_SENT = 0x05,
            SM_JOIN_RECEIVED = 0x06,
            SM_JOIN_RESPONSE_SENT = 0x07,
            SM_CONTRACT_JOIN_RECEIVED = 0x08,
            SM_CONTRACT_JOIN_RESPONSE_SENT = 0x09,
            SEC_CONFIRM_RECEIVED = 0x0A,
            SEC_CONFIRM_RESPONSE_SENT = 0x0B,
            JOINED_AND_CONFIGURED = 0x14,
            COMM_JOINSTATUS_ACK_NOT_SET = 0xFF //!< no join status in the message
        }

        /// <summary>
        /// DeviceYokogawa casts its join-status byte to this type, and only Joined (0x02) counts as
        /// joined there, so a device that is NowJoining reports not joined.
        /// </summary>
        public enum JoinStatusYokogawa : byte
        {
            NotJoined = 0x00,
            NowJoining = 0x01,
            Joined = 0x02
        }


        /// <summary>
        /// Enumeration for allowed GSAP service types
        /// </summary>
        public enum ServiceType : byte
        {
            SessionRequest = 0x01,
            LeaseRequest = 0x02,
            DeviceListRequest = 0x03,
            TopologyReportRequest = 0x04,
            ScheduleRequest = 0x05,
            DeviceHealthRequest = 0x06,
            NeighborHealthRequest = 0x07,
            NetworkHealthRequest = 0x08,
            TimeRequest = 0x09,
            ClientServerRequest = 0x0A,
            SubscribeRequest = 0x0C,
            /// <summary>
            /// There is no 0x8B response here; the Yokogawa factory decodes an incoming 0x0B as the
            /// reply to a publish request.
            /// </summary>
            PublishRequest = 0x0B,
            PublishIndication = 0x4B,
            WatchdogIndication = 0x4F,

            SessionResponse = 0x81,
            LeaseResponse = 0x82,
            DeviceListResponse = 0x83,
            TopologyReportResponse = 0x84,
            ScheduleResponse = 0x85,
            DeviceHealthResponse = 0x86,
            NeighborHealthResponse = 0x87,
            NetworkHealthResponse = 0x88,
            TimeResponse = 0x89,
            ClientServerResponse = 0x8A,
            SubscribeResponse = 0x8C,
            ExceptionMessage = 0xff
        }

        /// <summary>
        /// Gateway and device share the same value, so either name gives 0x02.
        /// </summary>
        public struct TSAPPort
        {
            public const ushort Gw = 0x02;
            public const ushort Device = 0x02;
        }

        public struct UapPort
        {
            public const ushort Gw = 0xF0B2;
            public const ushort Device = 0xF0B2;
        }

        /// <summary>
        /// Null is 0, the default value of an unset field of this type.
        /// </summary>
        public enum eGatewayType
        {
            Null = 0,
            NIVIS = 1,
            YOKOGAWA = 2,
            HONEYWELL = 3
        }

        /// <summary>
        /// GClientServerResponseYokogawa compares its status byte with SUCCESS,
        /// DEVICE_NOT_ACCESSIBLE_CACHE_BYPASSED and INVALID_LEASE. Its initial 0xFF status has no
        /// name here, so it prints as 255.
        /// </summary>
        public enum eResponseStatusCode : byte
        {
            SUCCESS = 0x00,
            SUCCESS_REDUCED = 0x01,
            SUCCESS_STALE = 0x02,
            LIMIT_EXCEEDED = 0x03,
            INVALID_TYPE = 0x04,
            INVALID_TYPE_INFO = 0x05,
            INVALID_SESSION = 0x06,
            INVALID_MODE = 0x07,
            INVALID_CATEGORY = 0x08,
            INVALID_ALERT = 0x09,
            DEVICE_NOT_ACCESSIBLE_CACHE_BYPASSED = 0x0A,
            CACHE_MISS = 0x0B,
            COMM_FAILED = 0x0C,
            INVALID_LEASE = 0x0D,
            ABORTED = 0x0E,
            NOT_ACCESSIBLE_BUFFERED = 0x0F,
            LEASE_EXPIRED = 0x10,
            INVALID_IP_OR_TAG_NAME = 0x11,
            GSDU_TOO_LARGE = 0x12,
            FAILURE = 0x13,
            BULK_TRANSFER_IN_PROGRESS = 0x14,
            TOO_MANY_OUTSTANDING_CLIENT_SERVER_REQUESTS = 0x15,
            LEASE_REQUESTED_TOO_SOON = 0x16,
            MAX_COMMITTED_BURSTS_EXCEEDED = 0x17,
            MAX_EXCESS_BURSTS_EXCEEDED = 0x18,
            INVALID_OPERATION = 0x19,
            TOO_MANY_CONCATENATED_REQUESTS = 0x1A,
            MAX_SIZE_CS_REQUEST_APDU_EXCEEDED = 0x1B,
            SERVICE_VERSION_NOT_SUPPORTED = 0x1C,
            INVALID_PARAMETER_COMBINATION = 0x1D
        }
    }
}
