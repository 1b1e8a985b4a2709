namespace common.Communication.GSAP.PacketFormats.Common
{
    using System.ComponentModel;

    /// <summary>
    /// A device which is connected to the gateway.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the 3-byte MAC address of device
        /// </summary>
        /// <returns></returns>
        string GetMAC();

        /// <summary>
        /// Two addresses are kept, the 128-bit NetworkAddress and the 64-bit UniqueDeviceId, while
        /// GetMAC returns a 3-byte form as a string.
        /// </summary>
        Address128 NetworkAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the role of the device (FieldDevice = 0, Advertise = 1, Router = 2)
        /// </summary>
        short DeviceRole { get; set; }

        /// <summary>
        /// Gets if the device is a ZalleNo device or not
        /// </summary>
        bool IsZalleNoDevice { get; }

        /// <summary>
        /// The UniqueDeviceId is the 8-byte MAC address
        /// </summary>
        Address64 UniqueDeviceId { get; set; }

        /// <summary>
        /// PowerSupplyStatus and JoinStatus are raw bytes; this interface gives no meaning to their
        /// values.
        /// </summary>
        byte PowerSupplyStatus { get; set; }

        byte JoinStatus { get; set; }

        VisibleString Manufacturer { get; set; }

        VisibleString Model { get; set; }

        VisibleString Revision { get; set; }

        VisibleString DeviceTag { get; set; }

        VisibleString SerialNo { get; set; }

        bool IsJoined { get; }

        string JoinStatusText { get; }
    }
}
