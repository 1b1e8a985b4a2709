using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using common.Properties;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    /// <summary>
    /// Holds device (Node/Field device/BBR) information. Contains mostly information about IPV6/GSAP Device
    /// </summary>
    public abstract class DeviceBase : IDevice, INotifyPropertyChanged
    {
        private Address128 _networkAddress;
        private Address64 _uniqueDeviceId;
        private VisibleString _manufacturer;
        private VisibleString _model;
        private VisibleString _revision;
        private VisibleString _deviceTag;
        private VisibleString _serialNo;
        private byte _joinStatus;

        #region Abstract properties

        /// <summary>
        /// Join status as text
        /// </summary>
        public abstract string JoinStatusText { get; }

        /// <summary>
        /// If the Device is joined in GSAP sense, not device specific.
        /// </summary>
        public abstract bool IsJoined { get; }
        #endregion


        #region Overrides/Equals

        /// <summary>
        /// Compares the address, unique ID and the five strings. DeviceRole, PowerSupplyStatus and
        /// JoinStatus are left out, so a device stays equal while its join state changes. The
        /// backing fields are read, so unset values compare as null rather than as the empty
        /// defaults the getters return.
        /// </summary>
        private bool Equals(DeviceBase other)
        {
            return Equals(_networkAddress, other._networkAddress)
                   && Equals(_deviceTag, other._deviceTag)
                   && Equals(_serialNo, other._serialNo)
                   && Equals(_model, other._model)
                   && Equals(_revision, other._revision)
                   && Equals(_manufacturer, other._manufacturer)
                   && Equals(_uniqueDeviceId, other._uniqueDeviceId);
        }

        /// <summary>
        /// Overridden to compare items in objects (otherwise references).
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            var device = obj as DeviceBase;
            return device != null && Equals(device);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields Equals compares, so equal devices hash alike. Multiplying
                // by 397 makes field order matter, and unchecked lets the product wrap instead of
                // throwing.
                var hashCode = (_networkAddress != null ? _networkAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_deviceTag != null ? _deviceTag.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_serialNo != null ? _serialNo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_model != null ? _model.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_revision != null ? _revision.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_manufacturer != null ? _manufacturer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_uniqueDeviceId != null ? _uniqueDeviceId.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(DeviceBase left, DeviceBase right)
        {
            // object.Equals handles nulls before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(DeviceBase left, DeviceBase right)
        {
            return !Equals(left, right);
        }

        #endregion

        #region Constructors


        protected DeviceBase()
        {
        }

        /// <summary>
        /// device must not be null. References are copied, so the Address128 is shared with the
        /// source device.
        /// </summary>
        protected DeviceBase(IDevice device)
        {
            JoinStatus = device.JoinStatus;
            NetworkAddress = device.NetworkAddress;
            DeviceRole = device.DeviceRole;
            UniqueDeviceId = device.UniqueDeviceId;
            PowerSupplyStatus = device.PowerSupplyStatus;
            JoinStatus = device.JoinStatus;
            Manufacturer = device.Manufacturer;
            Model = device.Model;
            Revision = device.Revision;
            DeviceTag = device.DeviceTag;
            SerialNo = device.SerialNo;
        }

        /// <summary>
        /// Constructs a device from input bytes starting at i (i is updated as bytes are consumed
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="i">source index</param>
        protected DeviceBase(List<byte> bytes, ref int i)
        {
            // The read order must match the packet: address, 2-byte role, unique ID, power status
            // byte, join status byte, then manufacturer, model, revision, tag and serial number.
            // When done, i points just past the serial number. Running out of bytes throws.
            NetworkAddress = new Address128(bytes, ref i);
            DeviceRole = bytes.AsInt16(ref i);
            UniqueDeviceId = new Address64(bytes, ref i);
            PowerSupplyStatus = bytes[i++];
            JoinStatus = bytes[i++];
            Manufacturer = new VisibleString(bytes, ref i);
            Model = new VisibleString(bytes, ref i);
            Revision = new VisibleString(bytes, ref i);
            DeviceTag = new VisibleString(bytes, ref i);
            SerialNo = new VisibleString(bytes, ref i);
        } 
        #endregion

        public override string ToString()
        {
            // The model text is trimmed at the end before formatting.
            return string.Format("{0}-{1}({2},Model={3},Revision={4})", DeviceTag, SerialNo, JoinStatusText,
                Model.ToString().TrimEnd(), Revision);
        }

        /// <summary>
        /// Returns last four bytes of serial number interpreted as hex. (ZalleNo device has MAC in serial number)
        /// </summary>
        /// <returns></returns>
        public string GetMAC()
        {
            if (SerialNo == null)
                return "";
            // Takes the last four characters of the serial number, so "N14110085202378" gives
            // "2378". For a shorter serial, Skip gets a negative count and the whole text is
            // returned.
            return SerialNo.Text.Skip(SerialNo.Text.Count - 4).Take(4).AsAsciiText();
        }

        #region IDevice Interface Implementation
        /// <summary>
        /// GSAP specific: IPV6/GSAP address. GSAP does not work with external IPs.
        /// </summary>
        public Address128 NetworkAddress
        {
            // Never returns null. An unset address reads as a new default Address128 each time,
            // which is not stored.
            get { return _networkAddress ?? new Address128(); }
            set { _networkAddress = value; }
        }

        /// <summary>
        /// Field/Access point, Router, Backbone router.
        /// </summary>
        public short DeviceRole { get; set; }

        public bool IsZalleNoDevice
        {
            get
            {
                // True if the manufacturer contains "GSC", or if the model names VN210 or Murata
                // and the tag does not name a backbone. The getters used here never return null.
                return Regex.IsMatch(Manufacturer.Text.AsAsciiText(), ".*GSC.*") ||
                       !IsBackBone && (IsVN210 || IsMurata);
            }
        }

        private bool IsBackBone
        {
            // This match ignores case, as the Murata match does. The GSC and VN210 matches are
            // case-sensitive.
            get { return Regex.IsMatch(DeviceTag.Text.AsAsciiText(), ".*Backbone.*", RegexOptions.IgnoreCase); }
        }

        private bool IsVN210
        {
            get { return Regex.IsMatch(Model.Text.AsAsciiText(), ".*VN210.*"); }
        }

        private bool IsMurata
        {
            get { return Regex.IsMatch(Model.Text.AsAsciiText(), ".*Murata.*", RegexOptions.IgnoreCase); }
        }

        /// <summary>
        /// GSAP specific: This is the unique ID of the device (similar to MAC of IP)
        /// </summary>
        public Address64 UniqueDeviceId
        {
            // Never returns null. An unset ID reads as a new default Address64 that is not stored.
            get { return _uniqueDeviceId ?? new Address64(); }
            set { _uniqueDeviceId = value; }
        }

        /// <summary>
        /// GSAP specific: Power status of the device
        /// E.g.: AC/DC Main power,
        /// Battery power,
        /// </summary>
        public byte PowerSupplyStatus { get; set; }

        /// <summary>
        /// Byte representing the join status of the device
        /// </summary>
        public byte JoinStatus
        {
            get { return _joinStatus; }
            set
            {
                // Raises events only on a real change. JoinStatusText is also notified because it
                // is derived from this byte.
                if (_joinStatus == value)
                    return;
                _joinStatus = value;
                OnPropertyChanged();
                OnPropertyChanged("JoinStatusText");
            }
        }

        ///<summary>VisibleString of device manufacturer.</summary>
        public VisibleString Manufacturer
        {
            // These string getters return a new empty VisibleString when the field is unset and do
            // not store it.
            get { return _manufacturer ?? new VisibleString(); }
            set { _manufacturer = value; }
        }

        ///<summary>VisibleString representing model.</summary>
        public VisibleString Model
        {
            get { return _model ?? new VisibleString(); }
            set { _model = value; }
        }

        ///<summary>VisibleString representing revision.</summary>
        public VisibleString Revision
        {
            get { return _revision ?? new VisibleString(); }
            set { _revision = value; }
        }

        /// <summary>
        /// VisibleString representing device tag. E.g.: "VIP4974909"
        /// </summary>
        public VisibleString DeviceTag
        {
            get { return _deviceTag ?? new VisibleString(); }
            set { _deviceTag = value; }
        }

        ///<summary>VisibleString representing serial number. E.g.: "N14110085202378". For zalleno device MAC is a part of serial number</summary>
        public VisibleString SerialNo
        {
            get { return _serialNo ?? new VisibleString(); }
            set { _serialNo = value; }
        }
        #endregion

        #region NotifyProperyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
