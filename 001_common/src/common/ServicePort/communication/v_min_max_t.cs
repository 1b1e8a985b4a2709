/*
 * Reads a two-byte minimum and maximum pair from a payload and advances the caller's index past
 * it; Min comes first in the data, although Max is declared first.
 */
namespace common.ServicePort.communication
{
    public class v_min_max_t
    {
        public v_min_max_t(byte[] payLoad, ref int payloadIx)
        {
            Min = payLoad[payloadIx++];
            Max = payLoad[payloadIx++];
        }

        public byte Max { get; set; }
        public byte Min { get; set; }

        public static int ByteCount => 2;
    }
}
