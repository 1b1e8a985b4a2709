/*
 * Contract for objects that turn themselves into a byte array.
 */
namespace common.ServicePort
{
    public interface IByteConvertable
    {
        byte[] AsBytes();
    }
}
