/*
 * Wraps a hardware message payload of 2 or 4 bytes and exposes its first two bytes as a serial
 * number. Reads and writes pass the same true flag to the byte helpers, so a value set through the
 * setter reads back unchanged.
 */
namespace common.ServicePort.Messages.NetworkByteOrder {
    using System.Collections.Generic;

    using global::common.Utilities;

    public class ServicePortHardwareMessageNBO : ServicePortHardwareMessage {
        public ServicePortHardwareMessageNBO(IEnumerable<byte> data)
            : base(data) { }

        public override bool DataIsValid
        {
            get
            {
                return (Data?.Count == 2) || (Data?.Count == 4);
            }
        }

        public ushort? SerialNumberNetworkByteOrder
        {
            get
            {
                return !DataIsValid ? (ushort?)null : Data.AsUint16(0, true);
            }

            // Null empties the payload. A value on a payload of any other length first replaces it
            // with two zero bytes; on a 4-byte payload only the first two bytes change.
            set
            {
                if (!value.HasValue)
                {
                    Data.Clear();
                    return;
                }
                if (!DataIsValid)
                {
                    Data.Clear();
                    Data.AddRange(new byte[2]);
                }
                var bytes = value.Value.AsBytes(true);
                Data[0] = bytes[0];
                Data[1] = bytes[1];
            }
        }

    }
}
