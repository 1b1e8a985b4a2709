using System.Security.Cryptography.X509Certificates;

namespace common.Communication.Profisafe.DataFormat
{
    /// <summary>
    /// Implements the VisualGas command and status byte.
    /// </summary>
    public class StatusByte : ControlStatusByteBase, IControlStatusByte
    {
        /// <summary>
        /// 1 = consecutive number the activation sequence.
        /// </summary>
        public bool cons_nr_R { get; set; }

        /// <summary>
        /// Toggles to worker host.    
        /// </summary> 
        public bool Toggle_d { get; set; }

        /// <summary>
        /// FV values sent to the worker host
        /// </summary>
        public bool FV_activated { get; set; }

        /// <summary>
        /// Watchdog timeout in Device or protocol error.  <see cref="eStatusByte.WD_timeout"/>
        /// 1 = F-Watchdog timeout in F-Device of CRC2 error in F-telegram.
        /// </summary>
        public bool WD_timeout { get; set; }

        /// <summary>
        /// CRC error in cyclic user data telegram, LE,CE,Timeout <see cref="eStatusByte.CE_CRC"/>
        /// 1 = CRC error in cyclic user data telegram.
        /// </summary>
        public bool CE_CRC { get; set; }

        /// <summary>
        /// State of F-device <see cref="eStatusByte.Device_Fault"/>;
        /// 1 = F-Device error, Safe State in F-Device, or communication error in safety module. 
        /// </summary>
        public bool Device_Fault { get; set; }

        /// <summary>
        /// If 1 a fail safe state will be intiated.
        /// </summary>
        public bool iPar_OK { get; set; }

        /// <summary>
        /// The Status Byte <see cref="eStatusByte"/> in Profi-Safe communication.
        /// </summary>
        public byte B
        {
            // Rebuilt from the seven flags on every read.
            get { return MaskB(); }
            // Replaces all seven flags at once from the received byte.
            set { UnMask(value); }
        }

        /// <summary>
        /// True only when no bit other than Toggle_d is set; e.g. B holding just the Toggle_d bit
        /// gives true, while any fault, cons_nr_R, FV_activated or iPar_OK bit gives false.
        /// </summary>
        public bool CanUseProcessValues => (B & ~(byte)eStatusByte.Toggle_d) == 0;

        /// <summary>
        /// Creates a statusByte with the value from the parameter b.
        /// </summary>
        /// <param name="b"></param>
        public StatusByte(byte b)
        {
            // There is no parameterless constructor, so a byte must always be supplied.
            UnMask(b);
        }

        private void UnMask(byte b)
        {
            cons_nr_R = UnMask(b, (byte)eStatusByte.cons_nr_R);
            Toggle_d = UnMask(b, (byte)eStatusByte.Toggle_d);
            FV_activated = UnMask(b, (byte)eStatusByte.FV_activated);
            WD_timeout = UnMask(b, (byte)eStatusByte.WD_timeout);
            CE_CRC = UnMask(b, (byte)eStatusByte.CE_CRC);
            Device_Fault = UnMask(b, (byte)eStatusByte.Device_Fault);
            iPar_OK = UnMask(b, (byte)eStatusByte.iPar_OK);
        }

        private void Mask(ref byte b, eStatusByte statusByte, bool propValue)
        {
            Mask(ref b, (byte)statusByte, propValue);
        }

        private byte MaskB()
        {
            // Starts at zero so only the seven named flags can appear in B.
            byte b = 0;

            Mask(ref b, eStatusByte.cons_nr_R, cons_nr_R);
            Mask(ref b, eStatusByte.Toggle_d, Toggle_d);
            Mask(ref b, eStatusByte.FV_activated, FV_activated);
            Mask(ref b, eStatusByte.WD_timeout, WD_timeout);
            Mask(ref b, eStatusByte.CE_CRC, CE_CRC);
            Mask(ref b, eStatusByte.Device_Fault, Device_Fault);
            Mask(ref b, eStatusByte.iPar_OK, iPar_OK);

            return b;
        }

        public override string ToString()
        {
            // Formats the packed byte through eStatusByte.
            return ((eStatusByte)B).ToString();
        }

        public void Toggle()
        {
            // Changes only Toggle_d; the other flags keep their values.
            Toggle_d = !Toggle_d;
        }
    }
}
