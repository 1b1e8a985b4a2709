/*
 * Models a 14-byte parameter block of two flag bytes, source and destination addresses, a watchdog
 * time and two CRC values, with change notification for data binding. The constructor reads the
 * fields from a payload at a caller-supplied index and moves that index past them. AsBytes emits
 * the fields in the same order, with the same flag passed to the conversion helpers. Every setter
 * raises PropertyChanged both for itself and for AsBytes, so a view bound to the serialized bytes
 * refreshes whenever any field changes. CalculateFPar sets Fcrc through the FPar conversion.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using common.Properties;
using common.Communication.Profisafe.DataFormat;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.communication
{
    public class fparam_t : INotifyPropertyChanged
    {
        /// <summary>
        /// Sum of the field widths: 1 + 1 + 2 + 2 + 2 + 4 + 2 = 14 bytes.
        /// </summary>
        public static int ByteCount => 14;
        private uint8_t _flag1 = 0;
        private uint8_t _flag2 = 0;
        private uint16_t _source = 0;
        private uint16_t _destination = 0;
        private uint16_t _wdTime = 0;
        private uint32_t _iparcrc = 0;
        private uint16_t _fcrc = 0;

        public uint8_t Flag1
        {
            get => _flag1;
            set
            {
                // Assigning an equal value returns early, so no notification is raised for it;
                // each setter below follows the same pattern.
                if (Equals(value, _flag1)) return;
                _flag1 = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        public uint8_t Flag2
        {
            get => _flag2;
            set
            {
                if (Equals(value, _flag2)) return;
                _flag2 = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        public uint16_t Source
        {
            get => _source;
            set
            {
                if (Equals(value, _source)) return;
                _source = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        public uint16_t Destination
        {
            get => _destination;
            set
            {
                if (Equals(value, _destination)) return;
                _destination = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        public uint16_t WdTime
        {
            get => _wdTime;
            set
            {
                if (Equals(value, _wdTime)) return;
                _wdTime = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        public uint32_t Iparcrc
        {
            get => _iparcrc;
            set
            {
                if (Equals(value, _iparcrc)) return;
                _iparcrc = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        public uint16_t Fcrc
        {
            get => _fcrc;
            set
            {
                if (Equals(value, _fcrc)) return;
                _fcrc = value;
                OnPropertyChanged();
                OnPropertyChanged("AsBytes");
            }
        }

        /// <summary>
        /// Reads 14 bytes starting at payloadIx and leaves payloadIx just past them, so a caller
        /// can go on parsing from the same buffer. The values go through the property setters, but
        /// no handler can be attached yet, so the events reach no one here.
        /// </summary>
        public fparam_t(byte[] payLoad, ref int payloadIx)
        {
            Flag1 = payLoad[payloadIx++];
            Flag2 = payLoad[payloadIx++];
            Source = payLoad.AsUint16(ref payloadIx, true);
            Destination = payLoad.AsUint16(ref payloadIx, true);
            WdTime = payLoad.AsUint16(ref payloadIx, true);
            Iparcrc = payLoad.AsUint32(ref payloadIx, true);
            Fcrc = payLoad.AsUint16(ref payloadIx, true);
        }

        public override string ToString()
        {
            return
                $"Flag1: {Flag1}, Flag2: {Flag2}, Source: {Source}, Destination: {Destination}, WdTime: {WdTime}, Iparcrc: {Iparcrc}, Fcrc: {Fcrc}";
        }

        public IEnumerable<byte> AsBytes
        {
            get
            {
                // The list is presized to ByteCount and filled in the constructor's read order.
                var rBytes = new List<byte>(ByteCount)
                {
                    Flag1,
                    Flag2
                };
                rBytes.AddRange(Source.Value.AsBytes(true));
                rBytes.AddRange(Destination.Value.AsBytes(true));
                rBytes.AddRange(WdTime.Value.AsBytes(true));
                rBytes.AddRange(Iparcrc.Value.AsBytes(true));
                rBytes.AddRange(Fcrc.Value.AsBytes(true));
                return rBytes;
            }
        }

        /// <summary>
        /// Converts this object with the explicit FPar cast and stores the resulting FParCrc in
        /// Fcrc. If that value differs from the current one, Fcrc and AsBytes change notifications
        /// follow.
        /// </summary>
        public void CalculateFPar()
        {
            FPar fpar = (FPar) this;
            Fcrc = fpar.FParCrc;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
