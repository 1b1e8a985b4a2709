/*
 * Byte codes for Protocol Translator message types, with requests paired to responses.
 */
namespace common.Communication.ProtocolTranslator.Handling
{
    public enum EnumProtocolTranslator : byte
    {
        RequestCS = 0x01,
        ResponseCS = 0x41,
        RequestPub = 0x60,
        ResponsePub = 0x61,
        RequestTimingStatus = 0x22,
    }
}
