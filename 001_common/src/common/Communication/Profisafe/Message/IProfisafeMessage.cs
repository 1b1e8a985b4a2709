/*
 * Shared message shape: a control-or-status byte, payload, CRC, FPar and monitoring number,
 * serialised by AsBytes. Host messages add a ControlByte and device messages a StatusByte.
 */
namespace common.Communication.Profisafe.Message
{
    using Auxiliary;
    using DataFormat;
    using System.Collections.Generic;

    public interface IProfisafeMessage
    {
        byte ControlOrStatusByte { get; }
        byte[] Payload { get; set; }
        uint Crc { get; set; }
        FPar FPar { get; set; }
        MonitoringNumber VirtualNumber { get; set; }
        List<byte> AsBytes();
    }

    public interface IProfisafeMessageHost : IProfisafeMessage
    {
        ControlByte ControlByte { get; set; }
    }

    public interface IProfisafeMessageDevice : IProfisafeMessage
    {
        StatusByte StatusByte { get; set; }
    }
}
