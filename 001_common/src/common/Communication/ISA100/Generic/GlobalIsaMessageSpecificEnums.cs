/*
 * Byte-backed ISA100 message enums; every member has an explicit value, so reordering the members
 * leaves the numbers unchanged.
 */
namespace common.Communication.ISA100.Generic
{
    /// <summary>
    /// Request and Response messages have different format.
    /// See a more detailed explanation of this enum and how to decide this enum.
    /// </summary>
    public enum MessageDirection : byte
    {
        Request = 0,
        Response = 1
    }

    /// <summary>
    /// Values run from 0 to 3, so they fit in two bits; _inferred_mode is the highest value.
    /// </summary>
    public enum ObjIdAddressingMode : byte
    {
        _4_bit_mode = 0,
        _8_bit_mode = 1,
        _16_bit_mode = 2,
        _inferred_mode = 3
    }

    /// <summary>
    /// Values run from 0 to 6; Read, Write and Execute are 3, 4 and 5 and are the type of the
    /// Operation property on client-server requests.
    /// </summary>
    public enum aslServiceType : byte
    {
        Publish = 0,
        AlertReport = 1,
        AlertAcknowledge = 2,
        Read = 3,
        Write = 4,
        Execute = 5,
        Tunnel = 6
    }

    public enum eCommunicationServiceType : byte
    {
        Periodic = 0,
        NonPeriodic = 1
    }

    public enum eContractNegotiability : byte
    {
        NegotiableAndRevocable = 0,
        NegotiableButNotRevocable = 1,
        NonNegotiableButRevocable = 2,
        NonNegotiableAndNotRevocable = 3
    }

    /// <summary>
    /// Values run from 0 to 3; BestEffortQueued is zero and is therefore the default.
    /// </summary>
    public enum eContractPriority : byte
    {
        BestEffortQueued = 0,
        RealTimeSequential = 1,
        RealTimeBuffer = 2,
        Networkcontrol = 3
    }

    public enum eContractRequestType : byte
    {
        NewContract = 0,
        ContractModification = 1,
        ContractRenewal = 2
    }

    /// <summary>
    /// Starts at 0x01, so the default value 0 has no named member.
    /// </summary>
    public enum eIsaStandardObject : byte
    {
        DMO = 0x01,
        ARMO = 0x02,
        DSMO = 0x03,
        DLMO = 0x04,
        NLMO = 0x05,
        TLMO = 0x06,
        ASLMO = 0x07,
        UDO = 0x08,
        DPO = 0x09,
        HRCO = 0x0A
   }
}
