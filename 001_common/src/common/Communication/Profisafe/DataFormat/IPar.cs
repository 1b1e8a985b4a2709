using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using common.Properties;
using common.ServicePort.common;
using common.Utilities;
using Map = common.Utilities.Map<common.Communication.Profisafe.DataFormat.IPar.eConfig, uint>;


namespace common.Communication.Profisafe.DataFormat
{
    /// <summary>
    /// Holds the ipar0 byte and its CRC. Bit 7 is the LEL standard flag, bit 6 is the integer flag,
    /// and the low six bits are the gas code. Every write goes through Value, so the CRC is derived
    /// from the byte through IParMap. Only byte 0 and the eight eConfig bytes have map entries.
    /// </summary>
    public class IPar : INotifyPropertyChanged
    {
        #region Constructors

        public IPar()
        {
            // Without this, a new instance holds byte 0 with CRC 0. Byte 0 is not an eConfig
            // member, so the GasConfig, GasValueFormat and LELStandard getters would throw
            // NotSupportedException.
            Config = eConfig.Methane;
        }

        #endregion

        #region Private Field IPar Constants

        private const byte IPAR0_LEL_STD_FLAG = 0b1000_0000;
        private const byte IPAR0_INTEGER_FLAG = 0b0100_0000;
        private const byte IPAR0_GAS_TYPE_MASK = 0b0011_1111;

        /// <summary>
        /// Each of these is the complement of the mask above it. They clear one field before the
        /// new value is ORed in. For example, 0xC1 &amp; 0xBF = 0x81.
        /// </summary>
        private const byte IPAR0_LEL_STD_FLAG_INV = 0b0111_1111;
        private const byte IPAR0_INTEGER_FLAG_INV = 0b1011_1111;
        private const byte IPAR0_GAS_TYPE_MASK_INV = 0b1100_0000;

        private const byte METHANE_ = 0b00000001;
        private const byte PROPANE_ = 0b00000010;

        #endregion

        #region IPar GasTypes as CRCs

        /// <summary>
        /// Crc = 4104977171
        /// </summary>
        public const uint MethaneCrc = 4104977171;

        /// <summary>
        /// Crc = 502598965
        /// </summary>
        public const uint PropaneCrc = 502598965;

        /// <summary>
        /// Crc = 1532779039 F6 AF 9B 9F
        /// </summary>
        public const uint MethaneCrcUs = 1532779039;

        /// <summary>
        /// Crc = 2986716217 B1 F9 6A B9
        /// </summary>
        public const uint PropaneCrcUs = 2986716217;

        /// <summary>
        /// Crc = 2740235157
        /// </summary>
        public const uint MethaneCrcInteger = 2740235157;

        /// <summary>
        /// Crc = 1242389939 
        /// </summary>
        public const uint PropaneCrcInteger = 1242389939;

        /// <summary>
        /// Crc = 212077209
        /// </summary>
        public const uint MethaneCrcUsInteger = 212077209;

        /// <summary>
        /// Crc = 3858627775
        /// </summary>
        public const uint PropaneCrcUsInteger = 3858627775;

        /// <summary>
        /// Equals the CRC that InitMap pairs with byte 0.
        /// </summary>
        public const uint NULL_CRC = 0;

        /// <summary>
        /// Two-way map between config byte and CRC. It is filled once, in the static constructor.
        /// </summary>
        private static readonly Map IParMap;
        #endregion

        #region Static Constructor

        /// <summary>
        /// Runs before the first instance is built, so the map is full before the instance
        /// constructor asks it for the Methane CRC.
        /// </summary>
        static IPar()
        {
            IParMap = new Map();
            InitMap();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Lists every enum member, so a new member appears here without further changes.
        /// </summary>
        public IEnumerable<eLELStandard> LELStandards => Enum.GetValues(typeof(eLELStandard)).Cast<eLELStandard>();

        public IEnumerable<eGasValueFormat> GasValueFormats => Enum.GetValues(typeof(eGasValueFormat)).Cast<eGasValueFormat>();

        public IEnumerable<eGasConfig> GasConfigs => Enum.GetValues(typeof(eGasConfig)).Cast<eGasConfig>();

        #region ipar0

        /// <summary>
        /// Bit 7   : LEL standard; 0 = IEC, 1 = NIOSH <br></br>   
        /// Bit 6-2 : Sensor value; 0 = float, 1 = uInt  <br></br> 
        /// Bit 1-0 : Gas type: 00 = not supported, 01 = LEL/Methane, 02 = LEL/Propane, others = Values for method dependent gas <br>st.
        /// </summary>
        private byte _value;

        #endregion

        #endregion
        /// <summary>
        /// Bit 7   : LEL standard; 0 = IEC, 1 = NIOSH <br></br>   
        /// Bit 6-2 : Sensor value; 0 = float, 1 = uInt  <br></br> 
        /// Bit 1-0 : Gas type: 00 = not supported, 01 = LEL/Methane, 02 = LEL/Propane, others = Values for method dependent gas <br>st.
        /// </summary>
        /// <returns>Ipar value. Bit 6-2 : Sensor value; 0 = float, 1 = uInt </returns>
        public byte Value
        {
            get => _value;
            set
            {
                // An unchanged byte raises no notifications and does not look up the CRC again.
                if (Equals(_value, value))
                {
                    return;
                }

                _value = value;
                // The CRC is stored before any notification, so listeners that read CRC already
                // see the value that matches the new byte.
                _crc = (uint32_t)GetIparCrc(_value);
                OnPropertyChanged(nameof(Value));
                // All of these properties are derived from the single byte, so each of them can
                // change.
                OnPropertyChanged(nameof(Config));
                OnPropertyChanged(nameof(GasConfig));
                OnPropertyChanged(nameof(GasValueFormat));
                OnPropertyChanged(nameof(LELStandard));
                OnPropertyChanged(nameof(CRC));
            }
        }


        /// <summary>
        /// These are the only bytes the class handles. &amp; binds tighter than |, so the gas code
        /// is masked first and the flags are ORed in afterwards. For example, PropaneUsInteger =
        /// 0x80 | 0x40 | 0x02 = 0xC2.
        /// </summary>
        public enum eConfig : byte
        {
            Methane = IPAR0_GAS_TYPE_MASK & METHANE_,
            Propane = IPAR0_GAS_TYPE_MASK & PROPANE_,

            MethaneUs = IPAR0_LEL_STD_FLAG | IPAR0_GAS_TYPE_MASK & METHANE_,
            PropaneUs = IPAR0_LEL_STD_FLAG | IPAR0_GAS_TYPE_MASK & PROPANE_,

            MethaneInteger = IPAR0_INTEGER_FLAG | IPAR0_GAS_TYPE_MASK & METHANE_,
            PropaneInteger = IPAR0_INTEGER_FLAG | IPAR0_GAS_TYPE_MASK & PROPANE_,

            MethaneUsInteger = IPAR0_LEL_STD_FLAG | IPAR0_INTEGER_FLAG | IPAR0_GAS_TYPE_MASK & METHANE_,
            PropaneUsInteger = IPAR0_LEL_STD_FLAG | IPAR0_INTEGER_FLAG | IPAR0_GAS_TYPE_MASK & PROPANE_
        }

        /// <summary>
        /// The values equal the gas code in the low bits, so a masked byte can be cast straight to
        /// this enum.
        /// </summary>
        public enum eGasConfig : byte
        {
            METHANE = 0x01,
            PROPANE = 0x02
        }

        /// <summary>
        /// INTEGER equals the integer flag bit, so it can be ORed into the byte directly.
        /// </summary>
        public enum eGasValueFormat : byte
        {
            /// <summary>
            /// Floating point decoding
            /// </summary>
            FLOAT = 0b0000_0000,

            /// <summary>
            /// Integer decoding 
            /// </summary>
            INTEGER = 0b0100_0000
        }

        public enum eLELStandard : byte
        {
            IEC = 0b0000_0000,
            NIOSH = IPAR0_LEL_STD_FLAG
        }

        /// <summary>
        /// Config as byte. It's used in FPar serialization.
        /// </summary>
        public eConfig Config
        {
            // The cast does not validate the byte. An undefined byte, such as 0, is only rejected
            // later by the Get* helpers.
            get => (eConfig)Value;
            set => Value = (byte)value;
        }
        public eGasValueFormat GasValueFormat
        {
            get => GetDataFormat(Config);
            set
            {
                // Reading the current format throws NotSupportedException while Value is
                // undefined, so this setter also throws in that case.
                if (value == GetDataFormat(Config))
                {
                    return;
                }
                SetIPar(value);
            }
        }

        public eGasConfig GasConfig
        {
            get => GetGasType(Config);
            set
            {
                if (value == GetGasType(Config))
                {
                    return;
                }

                SetIPar(value);
            }
        }


        public eLELStandard LELStandard
        {
            get => GetLELStandard(Config);
            set
            {
                if (value == GetLELStandard(Config))
                {
                    return;
                }
                SetIPar(value);
            }
        }

        #region IPar0 static helpers

        public static bool HasIntegerFlag(eConfig config)
        {
            return ((byte)config & IPAR0_INTEGER_FLAG) == IPAR0_INTEGER_FLAG;
        }

        public static bool HasIntegerFlag(eConfig config, eGasValueFormat format)
        {
            // Returns true when the flag agrees with the format. For FLOAT, that means the flag is
            // clear.
            return format == eGasValueFormat.INTEGER ? HasIntegerFlag(config) : !HasIntegerFlag(config);
        }

        /// <summary>
        /// Is the integer flag set?
        /// </summary>
        /// <returns>True if the integer flag is set.</returns>
        public bool IsIntegerFlag()
        {
            return (Value & IPAR0_INTEGER_FLAG) == IPAR0_INTEGER_FLAG;
        }

        private uint32_t _crc;

        #region IPar CRC
        public uint32_t CRC
        {
            get => _crc;
            set
            {
                if (Equals(value, _crc))
                {
                    return;
                }

                // The Value setter already derives _crc and raises CRC. The assignment that
                // follows keeps the value that was passed in.
                Value = GetIParValue((uint)value);
                _crc = value;
                OnPropertyChanged(nameof(CRC));
            }
        }

        #endregion

        #region GasType 

        /// <summary>
        /// Gets the gas type from the ipar0 config. 
        /// </summary>
        /// <param name="config"></param>
        /// <returns> The gas the ipar0 configuration is for.</returns>
        public static eGasConfig GetGasType(eConfig config)
        {
            // Throws NotSupportedException for any byte that is not an eConfig member, including
            // 0.
            ValidateIsDefined((byte)config);
            // Keeps the low six bits. For example, 0xC2 & 0x3F = 0x02, which is PROPANE.
            return (eGasConfig)(byte)(IPAR0_GAS_TYPE_MASK & (byte)config);
        }
        #endregion

        #region DataFormat

        /// <summary>
        /// Gets the data format from the ipar0 config.
        /// </summary>
        /// <param name="config">The configuration byte that define the format.</param>
        /// <returns>Format as Float or Integer .</returns>
        public static eGasValueFormat GetDataFormat(eConfig config)
        {
            ValidateIsDefined((byte)config);

            if (!HasIntegerFlag(config))
            {
                return eGasValueFormat.FLOAT;
            }

            return eGasValueFormat.INTEGER;
        }
        #endregion

        #region LELStandard

        /// <summary>
        /// Gets the lel standard from the ipar0 config.
        /// </summary>
        /// <param name="config"></param>
        /// <returns>IEC or NIOSH.</returns>
        public static eLELStandard GetLELStandard(eConfig config)
        {
            ValidateIsDefined((byte)config);

            // After masking, only 0 (IEC) or 0x80 (NIOSH) can remain.
            eLELStandard std = (eLELStandard)(byte)(IPAR0_LEL_STD_FLAG & (byte)config);

            if (std != 0 && std != eLELStandard.NIOSH)
            {
                throw new NotSupportedException($"Unepxeted LEL standard: {std}");
            }

            return std;
        }
        #endregion

        public static bool IsLELStandard(eConfig config, eLELStandard std)
        {
            ValidateIsDefined((byte)config);
            return GetLELStandard(config) == std;
        }

        /// <summary>
        /// Checks if the ipar configuration byte is handled or not
        /// </summary>
        /// <param name="ipar0"></param>
        /// <returns>True if the configuration is handled. Use eConfig when generating the known bytes </returns>
        public static bool IsDefinedEnum(byte ipar0)
        {
            // The argument is a byte, which matches eConfig's underlying type. Enum.IsDefined
            // throws ArgumentException if the value has a different integer type.
            return Enum.IsDefined(typeof(eConfig), ipar0);
        }

        /// <summary>
        /// Validates if the configuration byte is known or not and throws and erro if not.
        /// </summary>
        /// <param name="ipar0"></param>
        private static void ValidateIsDefined(byte ipar0)
        {
            if (!IsDefinedEnum(ipar0))
            {
                throw new NotSupportedException($"Do not know how to handle {ipar0}");
            }
        }

        /// <summary>
        /// Gets the configuration byte from the eGasConfig, eGasValueFormat and eLELStandard.
        /// </summary>
        /// <param name="gasConfigurationValue"></param>
        /// <param name="lelStandard"></param>
        /// <param name="gasValueFormat"></param>
        /// <returns></returns>
        public static eConfig GetIPar(eGasConfig gasConfigurationValue, eLELStandard lelStandard, eGasValueFormat gasValueFormat)
        {
            // There is no validation here. The result is always defined because all 2 × 2 × 2
            // combinations are eConfig members. For example, PROPANE | INTEGER | NIOSH = 0x02 |
            // 0x40 | 0x80 = 0xC2, which is PropaneUsInteger.
            return (eConfig)((byte)gasConfigurationValue | (byte)gasValueFormat | (byte)lelStandard);
        }

        /// <summary>
        /// Sets the ipar configuration byte from the eGasValueFormat. Value set as INF.
        /// </summary>
        /// <param name="gasValueFormat"></param>
        private void SetIPar(eGasValueFormat gasValueFormat)
        {
            // Only bit 6 changes. For example, 0xC1 with FLOAT becomes 0x81, which is MethaneUs.
            byte withoutGasFormat = (byte)(_value & IPAR0_INTEGER_FLAG_INV);
            Value = (byte)(withoutGasFormat | (byte)gasValueFormat);
        }

        /// <summary>
        /// Sets the ipar configuration byte from the eLELStandard. Value set as INF.
        /// </summary>
        /// <param name="lelStandard"></param>

        private void SetIPar(eLELStandard lelStandard)
        {
            // Only bit 7 changes. The gas code and the integer flag are kept.
            byte withoutLELStandard = (byte)(_value & IPAR0_LEL_STD_FLAG_INV);
            Value = (byte)(withoutLELStandard | (byte)lelStandard);
        }

        /// <summary>
        /// Sets the ipar configuration byte from the eGasConfig. Value set as INF. The existing GasValueFormat and LELStandard are kept.
        /// </summary>
        /// <param name="gasConfigurationValue"></param>
        private void SetIPar(eGasConfig gasConfigurationValue)
        {
            // Clears the low six bits and keeps both flags.
            byte withoutGasConfig = (byte)(_value & IPAR0_GAS_TYPE_MASK_INV);
            Value = (byte)(withoutGasConfig | (byte)gasConfigurationValue);
        }
        #endregion

        #region crc mapping

        /// <summary>
        /// Byte 0 is paired with NULL_CRC, so an instance that has never been configured still has
        /// a CRC entry.
        /// </summary>
        private static void InitMap()
        {
            // bytes values to CRCs
            IParMap.Add(0, 0);
            IParMap.Add(eConfig.Methane, MethaneCrc);
            IParMap.Add(eConfig.MethaneUs, MethaneCrcUs);
            IParMap.Add(eConfig.MethaneInteger, MethaneCrcInteger);
            IParMap.Add(eConfig.MethaneUsInteger, MethaneCrcUsInteger);

            IParMap.Add(eConfig.Propane, PropaneCrc);
            IParMap.Add(eConfig.PropaneUs, PropaneCrcUs);
            IParMap.Add(eConfig.PropaneInteger, PropaneCrcInteger);
            IParMap.Add(eConfig.PropaneUsInteger, PropaneCrcUsInteger);
        }

        /// <summary>
        /// Returns the CRC for ipar value with the corresponding value/settings. Used when serializing FPar.
        /// </summary> 
        public static uint GetIparCrc(ushort value)
        {
            // The cast drops the upper byte. For example, 0x0101 becomes 0x01, which is Methane.
            return IParMap.Forward[(eConfig)(byte)value];
        }
        public static uint GetIparCrc(eConfig value)
        {
            return IParMap.Forward[value];
        }

        /// <summary>
        /// Get the value for the selected Ipar CRC with the corresponding value/settings. 
        /// </summary>
        /// <param name="iparCrc"></param>
        /// <returns>ipar value.</returns>
        public static byte GetIParValue(uint iparCrc)
        {
            return (byte)IParMap.Reverse[iparCrc];
        }
        #endregion

        /// <summary>
        /// Is the integer flag set in the current configuration?
        /// </summary>
        public bool HasIntegerFlag()
        {
            return HasIntegerFlag(Config);
        }

        #region ToString  
        public override string ToString()
        {
            // For example, "PropaneUs(130)". An undefined byte prints as a number, e.g. "0(0)".
            return $"{Config}({Value})";
        }

        #endregion
        #region INotifyPropertyChanged part

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

}
