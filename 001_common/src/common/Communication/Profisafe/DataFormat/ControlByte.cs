using System.Collections.Generic;

namespace common.Communication.Profisafe.DataFormat
{

    /// <summary>
    /// Outgoing control byte: seven flags are kept as bools and packed into B on demand.
    /// </summary>
    public class ControlByte : ControlStatusByteBase, IControlStatusByte
    {
        public static IDictionary<string, byte> Dictionary;

        /// <summary>
        ///    Acknowledge to fail signals from F-device.    
        /// </summary>
        public bool ChF_Ack { get; set; }

        /// <summary>
        /// Must toggle to safety module.
        /// </summary>
        public bool Toggle_H { get; set; }

        /// <summary>
        /// Force F-device to use FV (returns FV values)
        /// </summary>
        public bool activate_FV { get; set; }

        /// <summary>
        /// Force the F-device to use TO 2 to 1 (replace F-ParameterSet with an other F-ParameterSet)
        /// </summary>
        public bool Use_TO2 { get; set; }

        /// <summary>
        /// Goto the ‘consecutive number operation mode’ in the safety module.
        /// </summary>
        public bool R_cons_nr { get; set; }

        /// <summary>
        /// Requested safe state of the device.   Set to false if the F-Device has no user acknowledge. 
        /// </summary>
        public bool OA_Req { get; set; }

        /// <summary>
        /// I-Parameter update is necessary.
        /// </summary>
        public bool iPar_EN { get; set; }

        /// <summary>
        /// Status Byte for VisualGas F-Gateway.
        /// </summary>
        public byte B
        {
            // Recomputed from the flags on every read, so flag changes show up at once.
            get { return MaskB(); }
            // Overwrites all seven flags from the given byte in one step.
            set { UnMask(value); }
        }

        /// <summary>
        /// The default of 0 starts with every flag cleared.
        /// </summary>
        public ControlByte(byte b = default(byte))
        {
            UnMask(b);
        }

        public override string ToString()
        {
            // Formats the packed byte through eControlbyte rather than listing the fields one by
            // one.
            return ((eControlbyte)B).ToString();
        }

        private void UnMask(byte b)
        {
            ChF_Ack = UnMask(b, (byte)eControlbyte.ChF_Ack);
            Toggle_H = UnMask(b, (byte)eControlbyte.Toggle_H);
            activate_FV = UnMask(b, (byte)eControlbyte.activate_FV);
            Use_TO2 = UnMask(b, (byte)eControlbyte.Use_TO2);
            R_cons_nr = UnMask(b, (byte)eControlbyte.R_cons_nr);
            OA_Req = UnMask(b, (byte)eControlbyte.OA_Req);
            iPar_EN = UnMask(b, (byte)eControlbyte.iPar_EN);
        }

        /// <summary>
        /// Masks the bit
        /// </summary>
        /// <param name="b"></param>
        /// <param name="Controlbyte">The control byte </param>
        /// <param name="propValue"></param>
        private void Mask(ref byte b, eControlbyte Controlbyte, bool propValue)
        {
            Mask(ref b, (byte)Controlbyte, propValue);
        }

        /// <summary>
        /// Masks the block status byte
        /// </summary>
        /// <returns></returns>
        private byte MaskB()
        {
            // Starting from zero means B carries only the seven flags set below.
            byte b = 0;

            Mask(ref b, eControlbyte.Toggle_H, Toggle_H);
            Mask(ref b, eControlbyte.activate_FV, activate_FV);
            Mask(ref b, eControlbyte.Use_TO2, Use_TO2);
            Mask(ref b, eControlbyte.R_cons_nr, R_cons_nr);
            Mask(ref b, eControlbyte.OA_Req, OA_Req);
            Mask(ref b, eControlbyte.iPar_EN, iPar_EN);
            Mask(ref b, eControlbyte.ChF_Ack, ChF_Ack);

            return b;
        }

        public void Toggle()
        {
            // Changes only Toggle_H; the other flags keep their values.
            Toggle_H = !Toggle_H;
        }
    }
}
