/*
 * Byte-array send and receive, with a flag that picks the device side.
 */
namespace common.Communication.Profisafe.Interfaces
{
    public interface IPsTestChannel
    {
        byte[] Receive(bool isdevice);

        void Send(byte[] bytes, bool isDevice);
    }
}
