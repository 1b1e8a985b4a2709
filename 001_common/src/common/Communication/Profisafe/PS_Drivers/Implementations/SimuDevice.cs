namespace common.Communication.Profisafe.PS_Drivers.Implementations
{
    public interface IDeviceDriverTest
    {
        void Stop();
        void StartDevice();
        void Dispose();
    }
}
