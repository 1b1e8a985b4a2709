using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Properties;
using common.Utilities;

namespace common.Communication.Profisafe.Message
{
    public class ProfisafeHostMessage : ProfisafeMessage, IProfisafeMessageHost
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ProfisafeHostMessage" /> class.
        /// </summary>
        /// <param name="pduBytes">PDUbytes contains the answer data from the DUT's DL layer</param>
        public ProfisafeHostMessage(byte[] pduBytes) : base(pduBytes)
        {
            // The control byte is read as the fourth byte from the end of the PDU, so a PDU
            // shorter than four bytes throws here.
            ControlByte = new ControlByte(pduBytes[(pduBytes.Length - 4)]);
        }

        /// <summary>
        /// ControlByte has no initializer, so it stays null here and ControlOrStatusByte reports 0.
        /// </summary>
        public ProfisafeHostMessage()
        {
        }

        public ProfisafeHostMessage([NotNull] FPar fPar,
                                    ControlByte controlOrStatusbyte, [NotNull] MonitoringNumber vnr,
                                    [NotNull] byte[] payload) : base(fPar, vnr, payload)
        {
            ControlByte = controlOrStatusbyte;
        }

        /// <summary>
        ///     Gets or sets the control byte.
        /// </summary>
        /// <value>The control byte.</value>
        public ControlByte ControlByte { get; set; }

        public override byte ControlOrStatusByte => ControlByte?.B ?? 0;

        public override string ToString()
        {
            // A null payload prints as empty brackets.
            return $"{ControlByte}, Msg=[{Payload?.AsHexString("{1}", "")}]";
        }
    }
}
