/*
 * Gas-calibration name for optical_mod_norm_t; it parses the same two floats and adds nothing.
 */
namespace common.ServicePort.sensor
{
    public class gascal_mod_norm_t : optical_mod_norm_t
    {
        public gascal_mod_norm_t(byte[] bytes, ref int parseIx) : base(bytes, ref parseIx)
        {
        }
    }
}
