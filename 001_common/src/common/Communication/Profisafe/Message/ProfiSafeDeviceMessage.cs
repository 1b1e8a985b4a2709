/*
 * Wraps a device-side PROFIsafe message, adding a status byte to the base message. The status byte
 * is either read from raw PDU bytes or passed in alongside the F-parameters, monitoring number and
 * payload, and it is exposed as the raw control-or-status byte.
 */
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Properties;
using common.Utilities;

namespace common.Communication.Profisafe.Message
{
    public class ProfiSafeDeviceMessage : ProfisafeMessage, IProfisafeMessageDevice
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ProfiSafeDeviceMessage" /> class.
        /// </summary>
        /// <param name="pduBytes">PDUbytes contains the answer data from the DUT's DL layer</param>
        public ProfiSafeDeviceMessage(byte[] pduBytes) : base(pduBytes)
        {
            // The status byte is the fourth byte from the end. For example, a 10-byte PDU gives
            // index 6.
            StatusByte = new StatusByte(pduBytes[(pduBytes.Length - 4)]);
        }

        /// <summary>
        /// The parameterless constructor keeps this status of 0, while the other constructors
        /// overwrite it.
        /// </summary>
        public StatusByte StatusByte { get; set; } = new StatusByte(0);

        public ProfiSafeDeviceMessage()
        {
        }

        public ProfiSafeDeviceMessage([NotNull] FPar fPar,
                                      StatusByte controlOrStatusbyte, [NotNull] MonitoringNumber vnr,
                                      [NotNull] byte[] payload) : base(fPar, vnr, payload)
        {
            StatusByte = controlOrStatusbyte;
        }

        /// <summary>
        /// Yields 0 when StatusByte has been set to null.
        /// </summary>
        public override byte ControlOrStatusByte => StatusByte?.B ?? 0;

        public override string ToString()
        {
            return $"{StatusByte}, Msg=[{Payload?.AsHexString("{1}", "")}]";
        }
    }
}
