namespace common.Communication.ISA100.Nivis_API
{
    using System;

    /// <summary>
    /// Int-backed unlike most enums here, so cast to byte where a single byte is written.
    /// </summary>
    public enum MessageClass
    {
        Pass = 0x01,
        Res = 0x02,
        Stack = 0x03,
        Api = 0x04,
        Ack = 0x05,
        Nack = 0x06
    }
   
    /// <summary>
    /// Codes run 0x01 to 0x0E without gaps, with 0x0D reserved.
    /// </summary>
    public enum ApiCommands : byte
    {
        API_HW_PLATFORM = 0x01,
        API_PROTOCOL_VERSION = 0x02,
        API_MAX_BUFFER = 0x03,
        API_MAX_SPI_SPEED = 0x04,
        API_UPDATE_SPI_SPEED = 0x05,
        API_MAX_UART_SPEED = 0x06,
        API_UPDATE_UART_SPEED = 0x07,
        API_UPDATE_POLLING_FREQ = 0x08,
        API_POLLING = 0x09,
        API_FW_ACTIVATION_REQ = 0x0A,
        API_ENERGY_LEFT = 0x0B,
        API_ENERGY_MODEM_REQ = 0x0C,
        RESERVED = 0x0D,
        API_SET_DEEP_SLEEP = 0x0E
    }

    /// <summary>
    /// Starts at 0x01, so a zeroed byte maps to no reason.
    /// </summary>
    public enum NACKMessageTypes : byte
    {
        Reserved = 0x01,
        Data_Overrun = 0x02,
        Packet_incomplete = 0x03,
        Parity_Error = 0x04,
        API_not_initialized = 0x05,
        API_Command_Error = 0x06,
        API_Busy = 0x07,
        API_Error = 0x08,
        Stack_Error = 0x09,
        Unsupported_feature_in_this_release = 0x0A,
        Firmware_update_error = 0x0B,
    }
 
    /// <summary>
    /// The two low bits form the priority, 0 to 3, e.g. PriBit1 | PriBit2 = 3; 0x10 and 0x20 are
    /// separate flags and other bits are reserved.
    /// </summary>
    [Flags]
    public enum PriorityAndFlags : byte
    {
        PriBit1 = 0x01,
        PriBit2 = 0x02,
        DiscardEligible = 0x10,
        ECNSupport = 0x20
        //All other values are Reserved
    }

    /// <summary>
    /// Starts at 0x0C; 0x10 and 0x12 are skipped and have no member.
    /// </summary>
    public enum StackSpecific : byte
    {
        ISA100_LINK_QUALITY = 0x0C,
        ISA100_GET_JOIN_STATUS = 0x0D,
        ISA100_GET_SECURITY_LEVEL = 0x0E,
        ISA100_GET_TAI_TIME = 0x0F,
        ISA100_GET_POWER_LEVEL = 0x11,
        ISA100_GET_ROUTING_MODE = 0x13,
        ISA100_GET_ADDR = 0x14,
        ISA100_CONTRACT_REQ = 0x15,
        ISA100_NOTIFY_ADD_CONTRACT = 0x16,
        ISA100_NOTIFY_DEL_CONTRACT = 0x17,
        ISA100_CONTRACT_TERMINATE = 0x18,
        ISA100_TL_APDU_REQUEST = 0x19,
        ISA100_TL_APDU_INDICATE = 0x1A,
        ISA100_NOTIFY_JOIN = 0x1B,
        ISA100_GET_INITIAL_INFO = 0x1C,
        ISA100_DMAP_ACCESS = 0x1D,
        ISA100_ADD_UAP_ALARM = 0x1E,
        ISA100_ON_UAP_ALARM_ACK = 0x1F,
        ISA100_NOTIFY_MALFORMED_APDU = 0x20,
        ISA100_NOTIFY_ALERT_DISABLE = 0x21
        //0x30-0x40 reserved for future Nivis-specific services
    }

    /// <summary>
    /// from table 32 UAPDO_RESPONSE
    /// </summary>
    public enum AckMessageTypes : byte
    {
        Data_received_properly = 0x01,
        Message_processed_and_sent_via_RF_channel = 0x02,
        Change_to_API_accepted = 0x03,
        Firmware_upgrade_page_accepted = 0x04
        //All other values are Reserved
    }

    /// <summary>
    /// Going by the names, 0 to 3 are successes and 4 to 6 failures.
    /// </summary>
    public enum eModemContractResponseCode : byte
    {
        success_with_immediate_effect = 0,
        success_with_delayed_effect = 1,
        success_with_immediate_effect_but_negotiated_down = 2,
        success_with_delayed_effect_butnegotiated_down = 3,
        failure_with_no_further_guidance = 4,
        failure_with_retry_guidance = 5,
        failure_with_retry_and_negotiationguidance = 6
        // all other values are reserved
    }

    /**
     * USed for debugging incoming messages from an expected modem
     */
    public enum eModemJoinStatus : byte
    {
        /// <summary>
        /// Values are implicit, 0 to 11 in declaration order as the trailing notes show; inserting
        /// a member shifts every later value.
        /// </summary>
        Discovery, // = 0,	//! Discovering advertising ISA100.11a devices
        Received_Advertise, // = 1,	//! Received an advertising ISA100.11a packet
        Find_Router_EUI64, // = 2,	//! Received an advertising ISA100.11a packet
        Wait_Router_EUI64_And_Send_Security_Join_Request, // = 3,	//! Received an advertising ISA100.11a packet
        Wait_Security_Join_Response, // = 4,			//! Wait for security join response
        Send_SM_Join_Request, // = 5,			//! Send System Manager Join request
        Wait_SM_Join_Response, // = 6,			//! Wait for System Manager Join response
        Send_SM_Contract_Request, // = 7,			//! Send System Manager Contract request
        Wait_SM_Contract_Response, // = 8,			//! Wait System Manager Contract response
        Send_Security_Conf_Request, // = 9,			//! Send Security manager configuration request
        Wait_Security_Conf_Response, // = 10,		//! Wait Security manager configuration response
        Device_Joined // = 11			//! Device successfully joined the ISA network
    }

    public enum eNotifyJoinStatus : byte
    {
        Disjoined = 0,
        Joined = 1
    }
   
    /// <summary>
    /// Int-backed with no explicit values given beyond these; 0 is IoOnly, so a default value is
    /// IoOnly.
    /// </summary>
    public enum RoutingType
    {
        IoOnly = 0,
        IoPlussRouter = 1
    }
}
