using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using common.Communication.Profisafe.Auxiliary;
using common.Properties;
using common.ServicePort.common;
using common.ServicePort.communication;
using common.Utilities;
using log4net;
using System.Collections.Generic;

namespace common.Communication.Profisafe.DataFormat
{
    /// <summary>
    /// F-Parameter block; each configurable value raises PropertyChanged only when it actually
    /// changes.
    /// </summary>
    public class FPar : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Flag1 sets only bit 2; Flag2 sets bits 3 and 6.
        /// </summary>
        private const byte ConstFPrmFlag1 = 0b00000100;
        private const byte ConstFPrmFlag2WithIpar = 0b01001000;
        private const ushort ConstFSourceAdd = 1;
        private const ushort FWdTimeConst = 24000;

        #endregion

        #region Configuration Fields

        /// <summary>
        /// Destination Address 
        /// </summary>

        #region F_DestAddr
        private ushort? _fDestAddr;
        public ushort? FDestAddr
        {
            // Never returns null: a missing value is stored as 0 on first read, without raising
            // PropertyChanged.
            get => _fDestAddr ?? (_fDestAddr = 0);
            set
            {
                // Skipping equal values keeps PropertyChanged from firing on no-op writes.
                if (_fDestAddr == value)
                {
                    return;
                }

                _fDestAddr = value;
                OnPropertyChanged(nameof(FDestAddr));
            }
        }
        #endregion

        #region F_soureAdd

        private ushort _fSourceAdd;
        public ushort FSourceAdd
        {
            get => _fSourceAdd;
            set
            {
                if (_fSourceAdd == value)
                {
                    return;
                }

                _fSourceAdd = value;
                OnPropertyChanged(nameof(FSourceAdd));
            }
        }
        #endregion


        #region FWdTime

        /// <summary>
        /// F_WdTime
        /// Is the watchdog time expressed in 0,5 ms. These values shall be expressed in a consistent manner, referring to the I&S device that is finally responsible for the output. 
        /// If the I&S device is not able to support the required value, the next lower value shall be taken.
        /// </summary>
        /// <returns></returns>
        private ushort _fwdTime;
        public ushort FwdTime
        {
            get => _fwdTime;
            set
            {
                if (_fwdTime == value)
                {
                    return;
                }

                _fwdTime = value;
                OnPropertyChanged(nameof(FwdTime));
            }
        }
        /// <summary>
        /// Integer division: the default 24000 gives 24, and anything below 1000 gives 0.
        /// </summary>
        public int FwdTimeSeconds => FwdTime / 1000;

        #endregion

        #region IPar
        private readonly Logger _log = new Logger("F-PAR");

        /// <summary>
        /// I-Par (I&S Parameter 0 (I-Par0)) is used to transmit a Unique identifier of F-IO-Device . Each supplier of PROFIsafe device shall 
        /// grant unique  values
        /// </summary>
        /// <returns>I-PAR0</returns>
        public IPar IPar0 { get; } = new IPar();

        #endregion
        #endregion

        #region   Protocol specified Fields

        /// <summary>
        /// F_Par_CRC calculated according to POFIsafe profile after inserting the F-Parameters from F_Par_Crc1 up to 
        /// F_Prm_Flag2 into F-Par telegram. The value of F_Par_Crc1is not exchanged during the generation of the CRC 
        /// </summary>
        /// <returns></returns>
        public ushort FParCrc => ProfIsafeCrc.f_crc(Serialize());

        /// <summary>
        /// Additional flags. <see href="F_Prm_Flag1"/> For VisualGas Must have the bit 7 ( =1 ) and the bit 2 enabled ( =1)
        /// </summary>
        /// <returns>7th byte: 1 Enable F_WD_Time check, 2 Enable iPAR use, other bits reserved </returns>
        public byte FPrmFlag1 { get; }

        /// <summary>
        /// Additional flags. <see href="F_Prm_Flag2"/> For VisualGas Must have the bit 7 set and bit 3 set if IPar is being used
        /// </summary>
        /// <returns>Bit 7  : F_Block_ID = 1 , F_Par_Version = 0, Bit 3 : F_SIL = 1, Other bit reserved</returns>
        public byte FPrmFlag2 { get; }

        #endregion


        #region Constructors
        /// <summary>
        /// Flags, source address and watchdog time come from the constants; only destination and
        /// the I-Par choice vary.
        /// </summary>
        public FPar(ushort? fDestAdd = null, IPar.eConfig ipar0 = IPar.eConfig.Methane)
        {
            FDestAddr = fDestAdd;
            FPrmFlag1 = ConstFPrmFlag1;
            FPrmFlag2 = ConstFPrmFlag2WithIpar;
            FSourceAdd = ConstFSourceAdd;
            FwdTime = FWdTimeConst;
            // Quiet, so construction writes no debug log entry.
            FParSet(eNumFParam.IPar, (byte)ipar0, quiet: true);
        }


        #endregion

        #region Publich Methods & Properties

        /// <summary>
        /// Layout differs from Serialize: flags come first and the F-Par CRC is appended at the
        /// end.
        /// </summary>
        public IEnumerable<byte> AsBytes
        {
            get
            {
                var ret = new List<byte> { FPrmFlag1, FPrmFlag2 };
                ret.AddRangeN(FSourceAdd);
                ret.AddRangeN(FDestAddr ?? 0);
                ret.AddRangeN(FwdTime);
                ret.AddRangeN((uint)IPar0.CRC);
                ret.AddRangeN(FParCrc);
                return ret;
            }
        }

        public override string ToString()
        {
            // Serialize runs twice here, once directly and once through FParCrc.
            return $"Dst:{FDestAddr?.ToString("X")}, " +
                $"Src:{FSourceAdd.ToString("X")}, " +
                $"WD timeout:{FwdTime}ms, " +
                $"I-Par: 0x{IPar0}, " +
                $"F-Par CRC:0x{FParCrc.ToString("X4")} - " +
                $"Bytes: {Serialize().AsHexString("{1}", "")}";
        }
        #endregion

        /// <summary>
        /// <see href="PROFIBUS Profile Safety_V2_0.pdf"/> Bytes order. Missing the last FChekSeqFV 4 bytes
        /// </summary>
        /// <returns>Byte representation of F-Par</returns>
        public byte[] Serialize()
        {
            // This is the CRC input; FParCrc itself is left out because FParCrc is computed from
            // this output.
            var serializedList = new List<byte>();

            var byteValue = IPar0.CRC.AsBytes().ToList();
            // The I-Par CRC goes in with its bytes in the reverse of AsBytes() order.
            byteValue.Reverse();
            serializedList.AddRange(byteValue);

            serializedList.Add(FPrmFlag1);
            serializedList.Add(FPrmFlag2);

            serializedList.AddRange(FSourceAdd.AsBytes(true));

            byte[] destaddrBytes = FDestAddr.HasValue ? FDestAddr.Value.AsBytes(true) : new byte[2];
            serializedList.AddRange(destaddrBytes);

            serializedList.AddRange(FwdTime.AsBytes(true));

            return serializedList.ToArray();
        }

        #region Enums
        public enum eNumFParam
        {
            Source = 1,
            Destination = 2,
            WatchDog = 3,
            IPar = 4

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the Destination, Source or WatchDog Time
        /// </summary>
        /// <param name="param">Destination/Source/WatchDog</param>
        /// <param name="value">New Value</param>
        /// <param name="checkRange">NOT USED. Checks that the value is in range for the selected parameter.</param>
        public bool FParSet(eNumFParam param, ushort value, bool checkRange = false, bool quiet = false)
        {
            // The change is detected before assigning, so the setter's own equality check still
            // applies afterwards.
            var isChanged = false;
            switch (param)
            {
                case eNumFParam.Destination:
                    isChanged = FDestAddr != value;
                    FDestAddr = value;
                    break;
                case eNumFParam.Source:
                    isChanged = FSourceAdd != value;
                    FSourceAdd = value;
                    break;
                case eNumFParam.WatchDog:
                    isChanged = FwdTime != value;
                    FwdTime = value;
                    break;
                case eNumFParam.IPar:
                    isChanged = IPar0.Value != value;
                    // Only the low 8 bits of value are stored; e.g. 0x0105 stores 0x05.
                    IPar0.Value = (byte)value;
                    break;
            }

            // Logging calls ToString, which recomputes the CRC; quiet suppresses both.
            if (isChanged && !quiet)
            {
                _log.LogDebug("Changing {0} to {1} : {2}", param, value, ToString());
            }

            return isChanged;
        }

        /// <summary>
        /// Set Default Fpar Without IPar
        /// </summary>
        public void SetDefaults()
        {
            // Each call below logs separately when it changes something; the flags are not
            // touched.
            _log.LogDebug("Setting default F-Par");
            FParSet(eNumFParam.WatchDog, FWdTimeConst);
            FParSet(eNumFParam.Source, ConstFSourceAdd);
            FParSet(eNumFParam.Destination, DefaultCommunicationSettings.Rev3_1.FPar.Destination);
            FParSet(eNumFParam.IPar, (byte)IPar.eConfig.Methane);
        }

        public ushort FparGet(eNumFParam param)
        {
            switch (param)
            {
                case eNumFParam.Destination:
                    // Safe to unwrap: the FDestAddr getter never returns null.
                    return FDestAddr.Value;
                case eNumFParam.Source:
                    return FSourceAdd;
                case eNumFParam.WatchDog:
                    return FwdTime;
                case eNumFParam.IPar:
                    return IPar0.Value;
                default:
                    // Values outside the enum read as 0.
                    return 0;
            }
        }


        /// <summary>
        /// Converts a service-port fparam_t, taking its flags and I-Par CRC instead of the
        /// constants.
        /// </summary>
        public static implicit operator FPar(common.ServicePort.communication.fparam_t fparam)
        {
            return new FPar(fparam);
        }
        #endregion
        #region Private Constructors
        private FPar(common.ServicePort.communication.fparam_t fpar)
        {
            // Explicit casts truncate wider fparam_t values to the field sizes.
            FDestAddr = (ushort)fpar.Destination;
            FPrmFlag1 = (byte)fpar.Flag1;
            FPrmFlag2 = (byte)fpar.Flag2;
            FSourceAdd = (ushort)fpar.Source;
            FwdTime = (ushort)fpar.WdTime;
            // Sets the CRC directly; IPar0.Value is not assigned here.
            IPar0.CRC = fpar.Iparcrc;

        }
        #endregion

        #region INotify Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Null when nothing has subscribed; the null-conditional then skips the call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }




}
