namespace common.Communication.Profisafe.DataFormat
{
    /// <summary>
    /// Implements the VisualGas command and status byte.
    /// </summary>
    public class ControlStatusByteBase
    {
        /// <summary>
        /// Checks if the specific bit is on or not.
        /// </summary>
        /// <param name="b">The control/status byte that is checked.</param>
        /// <param name="eCb">The control/status byte that should be check. </param>
        /// <returns>true if the control/status bit eCb is set, false if not.
        /// </returns>
        protected static bool UnMask(byte b, byte eCb)
        {
            // This is true only when every bit of eCb is set in b. An eCb of 0 is always true.
            return (b & eCb) == eCb;
        }

        /// <summary>
        /// Block masking/sets the bit.
        /// </summary>
        /// <param name="b">The control/status byte.</param>
        /// <param name="bitMask">The control/status byte that will me masked</param>
        /// <param name="propValue">ovalue to set</param>
        protected void Mask(ref byte b, byte bitMask, bool propValue)
        {
            // False leaves b unchanged, so this never clears a bit. Adding sets the bits only
            // while they are clear in b.
            if (propValue)
                b += bitMask;
        }
    }
}
