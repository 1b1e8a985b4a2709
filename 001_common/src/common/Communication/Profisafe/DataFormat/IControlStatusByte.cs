namespace common.Communication.Profisafe.DataFormat
{
    using System;
    using Message;

    /// <summary>
    /// Both byte kinds carry a toggle bit that must change with every transmission and is checked
    /// on receipt; see Toggle_H and Toggle_d.
    /// </summary>
    public interface IControlStatusByte
    {
        void Toggle();
    }

    /// <summary>
    /// Byte-backed flags using bits 0 to 6; 0x80 has no member. Bits combine with |, e.g. R_cons_nr
    /// | iPar_EN = 0x05.
    /// </summary>
    [Flags]
    public enum eControlbyte : byte
    {
        /// <summary>
        /// Bit 6, CHF_Ack (Control bit) 
        /// <para>
        /// If CHF_Ack =“1”,the host requests the device to send Device_Fault code to host. If Device_Fault code was sent, then CHF_Ack set to “0”,and goes to R_cons_nr bit.
        /// </para>
        /// <para>
        /// If CHF_Ack =“0”,then goes to R_cons_nr bit.
        /// </para>
        /// </summary>
        ChF_Ack     = 0x40,

        /// <summary>
        /// Bit 5, Toggle_h (Control bit) 
        /// <para>
        /// This bit must be toggled every data transmission and must be checked for each incoming message to the device.
        /// </para> 
        /// <para>
        /// If an old message has been received, the device should go to Fail-Safe state.
        /// </para> 
        /// </summary>
        Toggle_H    = 0x20,
        
        /// <summary>
        /// Bit 4, activate_FV (Control bit) 
        /// <para>
        /// If activate_FV = “0”,the fail-safe value handling function of F_Devices shall not be activated.
        /// </para>
        /// <para>
        /// If activate_FV =“1”,the host forces the device to go Fail-Safe state actively.
        /// </para>
        /// </summary>
        activate_FV = 0x10,
        
        /// <summary>
        /// Bit 3, use_TO2 (Control bit)
        /// <para> 
        /// If use_TO2 = “0”,the device doesn't adopt to these functions.
        /// </para>
        /// <para>
        /// If use_TO2 = “1”, the codes of communication and fail-safe resume will send from host to the device.
        /// </para>
        /// </summary>
        Use_TO2 = 0x08,

        /// <summary>
        /// Bit 2, R_cons_nr (Control bit)
        /// <para> 
        /// The first received message after monitoring number has been reset (i.e. F_iPar_CRC = 0) is accepted iff
        /// R_cons_nr (control byte) = “1" .F_Dest_Add  is incorrect at this condition. (see Chapter 7.4.2)
        /// </para>
        /// <para>
        /// If R_cons_nr = “0” , reset the monitoring number (i.e. F_iPar_CRC = 0)
        /// </para>
        /// </summary>
        R_cons_nr   = 0x04,

        /// <summary>
        /// Bit 1, Oa_Req (Control bit) 
        /// <para>
        /// This bit is used to request the acknowledge from device to host.
        /// </para>
        /// <para> 
        /// Oa_Req bit must be “0” when F_iPar_CRC = 0.
        /// </para>
        /// </summary>
        OA_Req      = 0x02,

        /// <summary>
        /// Bit 0, IPar_EN_1 (Control bit) 
        /// <para> 
        /// If IPar_EN_1 = “1”, send I-parameter to the device. The device checks the I-parameters and responses ( refer to Chapter 10.2 ).
        /// </para>
        /// </summary>
        iPar_EN     = 0x01,
    }

    /// <summary>
    /// Int-backed, unlike eControlbyte, so cast to byte when packing a status byte. Its bits sit at
    /// the same positions as the control bits: Toggle_d and Toggle_H are both 0x20, FV_activated
    /// and activate_FV both 0x10. Example: a status of 0x11 is FV_activated | iPar_OK. As with the
    /// control byte, 0x80 has no member and several bits can be set at once, so test bits with a
    /// mask rather than equality.
    /// </summary>
    [Flags]
    public enum eStatusByte
    {
        /// <summary>
        /// Bit 6, R_cons_nr (Status bit), 
        /// <para> 
        /// Indicates the value of CBR_nr sent by the host to the device.
        /// 原機無此bit
        /// </para>
        /// </summary>
        cons_nr_R = 0x40,

        /// <summary>
        // Bit 5, Toggle_d (Status bit) 
        /// <para> 
        /// The first received message with Toggle_d =“0” is OK. If the device receives a telegram with the same state – a fault is indicated.
        /// </para>
        /// </summary>
        Toggle_d = 0x20,

        /// <summary>
        /// Bit 4, FV_activated (Status bit) 
        /// <para> 
        /// If FV_activated = “1”,the device is in F-Passivation state. If FV_activated=”0”, the device is in F-Operation state.
        /// </para>
        /// </summary>
        FV_activated = 0x10,

        /// <summary>
        /// Bit 3, WD_timeout (Status bit) 
        /// <para> 
        /// If WD_timeout = ” 1”, F_WD_Time was expired.
        /// </para>
        /// </summary>
        WD_timeout = 0x08,

        /// <summary>
        /// Bit 2, CE_CRC (Status bit) 
        /// <para> 
        /// If CE_CRC =”1”, the device determines a residual error. It also indicates if TESTMODE of Fail-Safe Device is DANGER_F_DEVICE_MODE.
        /// </para>
        /// </summary>
        CE_CRC = 0x04,

        /// <summary>
        /// Bit 1, Device fault (Status bit) 
        /// <para>
        /// A hardware fault delivered from Fail-Safe Device to host.
        /// </para>
        /// <para> 
        /// The detail information is saved in device's code index.
        /// </para>
        /// <para>
        /// Indicates the device state F_OPDGeneral data not present in the F_iPar CRC or ID has been received, the device is in F-Passivation state.
        /// </para>
        /// </summary>
        Device_Fault = 0x02,

        /// <summary>
        /// Bit 0, iPar_OK (Status bit) 
        /// <para> 
        /// Indicate the device's I-parameters are valid or not valid, refer to status code below for details.
        /// </para>
        /// <para>
        /// If iPar_EN_R = “1” or the device is forced to go fail safe status, iPar_OK must be “0”.
        /// </para>
        /// </summary>
        iPar_OK =0x01,
    }
}
