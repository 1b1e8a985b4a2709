/*
 * Builds a fixed table of service-port attributes: public byte constants hold the attribute ids,
 * and the constructor hands each one, with its owning eModuleId, the constant's name as text, a
 * display label and a C-style layout string, to ServicePortAttribute.RegisterAttribute together
 * with this registry. The same ids recur in many modules, so an entry is picked out by its module
 * id and attribute id together, never by the id alone. Callers read the entries through
 * KnownAttributes, which the explicit interface member hands out as the same set instance.
 * SubsystemAttributes narrows that set by a range of module ids when asked for "sensor". The
 * constructor's RegisterAttribute calls are the only work done at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace common.ServicePort
{
    /// <summary>
    /// Holds no state besides MinVersion and the KnownAttributes set. Both are created with the
    /// instance, and the set is a public mutable HashSet, so what it holds after construction also
    /// depends on what callers do with it.
    /// </summary>
    public class ServicePortAttributeRegistry350 : IServicePortAttributeRegistry
    {
        /// <summary>
        /// Bootloader ids run 1 to 4 in declaration order: reset, application start, ready and the
        /// version/CRC record. All four are registered under MODULE_ID_BOOTLOADER.
        /// </summary>
        public const byte BOOTLOADER_ATTRIBUTE_RESET = 1;
        public const byte BOOTLOADER_ATTRIBUTE_APP_START = 2;
        public const byte BOOTLOADER_ATTRIBUTE_READY = 3;
        public const byte BOOTLOADER_ATTRIBUTE_VERSION_CRC = 4;
        /// <summary>
        /// These four constants all equal 1. They are registered under four different modules (HW
        /// bit, config, systemp and panic), and only the module id passed alongside keeps them
        /// apart.
        /// </summary>
        public const byte ATTRID_BATTMON_DIAG_DATA = 1;
        public const byte ATTRID_CONFIG_DIAG_DATA = 1;
        public const byte SYSTEMP_ATTRID_STATISTICS = 1;
        public const byte SERVICEPORT_ATTRID_PANIC = 1;
        /// <summary>
        /// HAL ids form three blocks: 1 to 4 for the heater, sleep, pressure and battery records,
        /// 17 for EEPROM access, and 33 to 35 for the RF message and RF on/off entries. All of them
        /// go to MODULE_ID_HAL.
        /// </summary>
        public const byte SERVICEPORT_ATTRID_HEATER_INFO = 1;
        public const byte SERVICEPORT_ATTRID_SLEEP_INFO = 2;
        public const byte SERVICEPORT_ATTRID_PRESSURE = 3;
        public const byte SERVICEPORT_ATTRID_BATTERY_INFO = 4;
        public const byte SERVICEPORT_ATTRID_EEPROM_ACCESS = 17;
        public const byte SERVICEPORT_ATTRID_RF_MSG_RCVD = 33;
        public const byte SERVICEPORT_ATTRID_RF_MSG_SENT = 34;
        public const byte SERVICEPORT_ATTRID_RF_ON_OFF = 35;
        /// <summary>
        /// The only attribute of MODULE_ID_SYS_CLK. Its layout string is just the type name
        /// safe_data_uint32_t, with no field name.
        /// </summary>
        public const byte SYSCLK_ATTRIBUTE_RTC_SECOND = 1;
        /// <summary>
        /// Service API ids are 1, 3 and 4, with no constant for 2.
        /// </summary>
        public const byte SERVICEPORT_API_ATTRID_MODULES = 1;
        public const byte SERVICEPORT_API_ATTRID_TICK = 3;
        public const byte SERVICEPORT_API_ATTRID_BOOT = 4;
        /// <summary>
        /// The event log and diagnostics both put their wipe entry at 16, clear of their read and
        /// append ids 1 to 3. Diagnostics also uses 17 for its counters.
        /// </summary>
        public const byte EVENTLOG_ATTRID_COUNT = 1;
        public const byte EVENTLOG_ATTRID_ENTRY = 2;
        public const byte EVENTLOG_ATTRID_WIPE = 16;
        public const byte DIAGNOSTICS_ATTRID_ENTRY_INFO = 1;
        public const byte DIAGNOSTICS_ATTRID_APPEND = 2;
        public const byte DIAGNOSTICS_ATTRID_READ = 3;
        public const byte DIAGNOSTICS_ATTRID_WIPE = 16;
        public const byte DIAGNOSTICS_ATTRID_COUNTERS = 17;
        /// <summary>
        /// Service-port ids that carry no module prefix in their names. 255 is the largest value a
        /// byte constant can hold.
        /// </summary>
        public const byte SERVICEPORT_ATTRID_ALL = 0;
        public const byte SERVICEPORT_ATTRID_LIST_ATTRIBUTES = 129;
        public const byte SERVICEPORT_ATTRID_LOGLEVEL = 130;
        public const byte SERVICEPORT_ATTRID_LOG = 131;
        public const byte SERVICEPORT_ATTRID_UNKNOWN = 255;
        /// <summary>
        /// Application ids fall in two blocks: 1 to 5 plus 7 for boot, version, MCU id, hardware
        /// id, MAC and reset, and 17 to 20 for integrity, sensor output, communication and
        /// timestamps.
        /// </summary>
        public const byte APPLICATION_ATTRID_BOOT = 1;
        public const byte APPLICATION_ATTRID_VERSION = 2;
        public const byte APPLICATION_ATTRID_MCUID = 3;
        public const byte APPLICATION_ATTRID_HWID = 4;
        /// <summary>
        /// The constructor still registers id 5 under MODULE_ID_SERVICE_APP. It uses the same
        /// 8-byte MAC layout text that ATTRID_COMM_MAC (9) is given under MODULE_ID_COMMUNICATION.
        /// </summary>
        [Obsolete]
        public const byte APPLICATION_ATTRID_MAC = 5;
        public const byte APPLICATION_ATTRID_RESET = 7;
        public const byte APPLICATION_ATTRID_INTEGRITY_DATA = 17;
        public const byte APPLICATION_ATTRID_SENSOROUTPUT = 18;
        public const byte APPLICATION_ATTRID_COMMUNICATION = 19;
        public const byte APPLICATION_ATTRID_SYSCLK = 20;
        public const byte PFM_ATTRID_STATE = 1;
        /// <summary>
        /// Sensor ids are grouped in steps of 16 after the control block 1 to 8: output 17,
        /// timestamp 33, temperature 49, init statuses 65 to 67 and diagnostics 81 to 82. For
        /// example, 65 is 49 + 16.
        /// </summary>
        public const byte SENSOR_ATTRID_INTERNALS = 1;
        public const byte SENSOR_ATTRID_CALINIT = 2;
        public const byte SENSOR_ATTRID_OPMODE = 3;
        public const byte SENSOR_ATTRID_CALINFO = 4;
        public const byte SENSOR_ATTRID_CALSTATUS = 5;
        public const byte SENSOR_ATTRID_OPSTATE = 7;
        public const byte SENSOR_ATTRID_MEAS_STATE = 8;
        public const byte SENSOR_ATTRID_OUTPUT = 17;
        public const byte SENSOR_ATTRID_TIMESTAMP = 33;
        public const byte SENSOR_ATTRID_SYSTEMP_C = 49;
        public const byte SENSOR_ATTRID_SYSTEMP_INIT_STATUS = 65;
        public const byte SENSOR_ATTRID_US_INIT_STATUS = 66;
        public const byte SENSOR_ATTRID_OS_INIT_STATUS = 67;
        public const byte SENSOR_ATTRID_DIAG_COUNTERS = 81;
        public const byte SENSOR_ATTRID_DIAG_BITS = 82;
        /// <summary>
        /// Optical ids use the same 16-step spacing: 17 and 21, 33 and 34, 41, 49 and 50, 65 and
        /// 66, 81 and 82, 97 and 113. SRC_LEVEL_PCT (49) is declared after SRC_LEVEL_GOL_PCT (50),
        /// so declaration order is not numeric order.
        /// </summary>
        public const byte OPTICAL_ATTRIBUTE_OUT = 17;
        public const byte OPTICAL_ATTRIBUTE_TIMESTAMP = 21;
        public const byte OPTICAL_ATTRIBUTE_V_M = 33;
        public const byte OPTICAL_ATTRIBUTE_V_P = 34;
        public const byte OPTICAL_ATTRIBUTE_V_FILT = 41;
        public const byte OPTICAL_ATTRIBUTE_SRC_LEVEL_GOL_PCT = 50;
        public const byte OPTICAL_ATTRIBUTE_SRC_LEVEL_PCT = 49;
        /// <summary>
        /// Each _0/_1 pair differs by one in value. Each pair is registered with identical layout
        /// text, so only the id and the name suffix tell the two entries apart.
        /// </summary>
        public const byte OPTICAL_ATTRIBUTE_GAS_C_PPM_0 = 65;
        public const byte OPTICAL_ATTRIBUTE_GAS_C_PPM_1 = 66;
        public const byte OPTICAL_ATTRIBUTE_GAS_PV_0 = 81;
        public const byte OPTICAL_ATTRIBUTE_GAS_PV_1 = 82;
        public const byte OPTICAL_ATTRIBUTE_RAW = 97;
        public const byte OPTICAL_ATTRIBUTE_DIAG = 113;
        /// <summary>
        /// Ultrasonic ids: 1 for internals, 17 to 19 for output and the measurement window, and 33
        /// for timing. The window center and half-width are each registered as a single float.
        /// </summary>
        public const byte ULTRASONIC_ATTRIBUTE_INTERNALS = 1;
        public const byte ULTRASONIC_ATTRIBUTE_OUT = 17;
        public const byte ULTRASONIC_ATTRIBUTE_WINDOW_CENTER = 18;
        public const byte ULTRASONIC_ATTRIBUTE_WINDOW_HALFWIDTH = 19;
        public const byte ULTRASONIC_ATTRIBUTE_TIMING = 33;
        /// <summary>
        /// IR source ids: 1 for the init status, then 17 and 18 for the resistance and
        /// last-used-time values. All three go to MODULE_ID_IRSRC.
        /// </summary>
        public const byte IRSRC_ATTRID_INIT_STATUS = 1;
        public const byte IRSRC_ATTRID_OPERATING_RESISTANCE_OHM = 17;
        public const byte IRSRC_ATTRID_LAST_TIME_USED_MS = 18;
        /// <summary>
        /// Heater ids run 1 to 6 consecutively. The first four are registered with an empty layout
        /// string, while the last two carry real layouts.
        /// </summary>
        public const byte HEATER_SP_ATTRID_MODE_INNER = 1;
        public const byte HEATER_SP_ATTRID_MODE_OUTER = 2;
        public const byte HEATER_SP_ATTRID_DATA = 3;
        public const byte HEATER_SP_ATTRID_PARAMS = 4;
        public const byte HEATER_SP_ATTRID_ACCUMULATED_TIME_S = 5;
        public const byte HEATER_SP_ATTRID_TRANSITION_COUNTERS = 6;
        public const byte SP_ATTRID_CALDATA_INFO = 33;
        /// <summary>
        /// The six calibration group ids are consecutive. OFFSETn equals 64 + n, so OFFSET3 is 67.
        /// Like SP_ATTRID_CALDATA_INFO (33), all six are registered under MODULE_ID_CALDATA.
        /// </summary>
        public const byte CALDATA_SP_GROUP_ATTR_OFFSET0 = 64;
        public const byte CALDATA_SP_GROUP_ATTR_OFFSET1 = 65;
        public const byte CALDATA_SP_GROUP_ATTR_OFFSET2 = 66;
        public const byte CALDATA_SP_GROUP_ATTR_OFFSET3 = 67;
        public const byte CALDATA_SP_GROUP_ATTR_OFFSET4 = 68;
        public const byte CALDATA_SP_GROUP_ATTR_OFFSET5 = 69;
        /// <summary>
        /// Integrity uses id 1 for its data record and 240 for the ignore-hardware-error value. 240
        /// is the largest module-specific id declared in this class.
        /// </summary>
        public const byte SERVICEPORT_ATTRID_INTEGRITY_DATA = 1;
        public const byte INTEGRITY_ATTRIBUTE_IGNORE_HW_ERROR = 240;
        /// <summary>
        /// Fault-insertion ids start at 0, not 1. So SW_FAULT_ATTRIBUTE_ADDRESS has the same value
        /// as SERVICEPORT_ATTRID_ALL, and only MODULE_ID_INTGRTY_FAULTINSERT separates them.
        /// </summary>
        public const byte SW_FAULT_ATTRIBUTE_ADDRESS = 0;
        public const byte SW_FAULT_ATTRIBUTE_RAM = 1;
        public const byte SW_FAULT_ATTRIBUTE_COUNTERS = 2;
        public const byte SW_FAULT_ATTRIBUTE_PFM = 3;
        /// <summary>
        /// Battery monitor ids run 17 to 20: percent left, days left, mAh left and the accumulator
        /// read.
        /// </summary>
        public const byte SERVICEPORT_ATTRID_BATT_PC_LEFT = 17;
        public const byte SERVICEPORT_ATTRID_BATT_DAYS_LEFT = 18;
        public const byte SERVICEPORT_ATTRID_BATT_mAh_LEFT = 19;
        public const byte SERVICEPORT_ATTRID_BATT_READACCU = 20;
        public const byte MEMTEST_ATTRID_RAM_TEST = 1;
        public const byte MEMTEST_ATTRID_CODE_TEST = 2;
        /// <summary>
        /// UART ids are 1 and 2 for subscribe and status, then 16 for the override entry.
        /// </summary>
        public const byte SERVICEPORT_UART_ATTRID_SUBSCRIBE = 1;
        public const byte SERVICEPORT_UART_ATTRID_STATUS = 2;
        public const byte SERVICEPORT_UART_ATTRID_OVERRIDE = 16;
        /// <summary>
        /// Communication ids run 1 to 9, then 16, 17 and 32. ATTRID_COMM_MAC (9) is registered next
        /// to the application MAC rather than in the communication block.
        /// </summary>
        public const byte ATTRID_COMM_PROVISION = 1;
        public const byte ATTRID_COMM_FACTORYDEFAULT = 2;
        public const byte ATTRID_COMM_JOINSTATUS = 3;
        public const byte ATTRID_COMM_CONTRACTSTATUS = 4;
        public const byte ATTRID_COMM_RX_DIAG = 5;
        public const byte ATTRID_COMM_F_APP_INIT = 6;
        public const byte ATTRID_RF_TEST_MODE = 7;
        public const byte ATTRID_COMM_PROVISION_STATE = 8;
        public const byte ATTRID_COMM_MAC = 9;
        public const byte ATTRID_COMM_STATE = 16;
        public const byte ATTRID_COMM_DMAP_ACCESS = 17;
        public const byte ATTRID_COMM_DIAG_STATUS = 32;
        /// <summary>
        /// Declared among the communication ids, but both are registered under
        /// MODULE_ID_RADIO_MODEM_API.
        /// </summary>
        public const byte ATTRID_JOIN_COUNTER = 33;
        public const byte ATTRID_CONNECTION_PARAMS = 34;
        public const byte ATTRID_ISA100_DISPERSION = 1;
        public const byte ATTRID_ISA100_CONSENTRATOR = 2;
        /// <summary>
        /// Communication config ids are 1 to 6, 9, 10, 12, 13, 15 and 16. Each single-value id
        /// matches a field of the ATTRID_COMM_CONFIG (13) record; for example, 16 is its uint16_t
        /// blindspot_settings.
        /// </summary>
        public const byte ATTRID_COMM_JOIN_FREQ = 1;
        public const byte ATTRID_COMM_CONTRACT_FREQ = 2;
        public const byte ATTRID_COMM_GATEWAY = 3;
        public const byte ATTRID_COMM_VENDOR_ID = 4;
        public const byte ATTRID_COMM_MODEL_ID = 5;
        public const byte ATTRID_COMM_DEVICE_REVISION = 6;
        public const byte ATTRID_COMM_PUBLISH_FACTOR = 9;
        public const byte ATTRID_COMM_RECONNECT_FACTOR = 10;
        public const byte ATTRID_COMM_FPARAM = 12;
        public const byte ATTRID_COMM_CONFIG = 13;
        public const byte ATTRID_COMM_TIMEOUT = 15;
        public const byte ATTRID_COMM_BLINDSPOT_SETTINGS = 16;
        public const byte ATTRID_MFG_DATA = 1;

        /// <summary>
        /// Fixed at 3.0.0. A getter-only auto-property with an initializer is set once when the
        /// instance is built and cannot be reassigned.
        /// </summary>
        public Version MinVersion { get; } = new Version(3, 0, 0);
        /// <summary>
        /// Explicit interface member that returns the very HashSet the public property holds.
        /// Entries added or removed through either view are seen by both.
        /// </summary>
        HashSet<ServicePortAttribute> IServicePortAttributeRegistry.KnownAttributes => KnownAttributes;
        /// <summary>
        /// Gets the map of attributes that are applicable for this FW version
        /// </summary>
        public HashSet<ServicePortAttribute> KnownAttributes { get; } = new HashSet<ServicePortAttribute>();

        /// <summary>
        /// Gets the attributes of the modules of a subsystem; the sensor modules are numbered from MODULE_ID_CALDATA up to the production modules.
        /// </summary>
        public IEnumerable<ServicePortAttribute> SubsystemAttributes(string subsystem)
        {
            // Uses C#'s string ==, an exact, case-sensitive ordinal comparison. "Sensor", "sensor
            // " and null all take the empty branch.
            if (subsystem != "sensor")
            {
                // Returns a new empty list rather than null, so callers can enumerate the result
                // without a null check.
                return new List<ServicePortAttribute>();
            }
            // Where is deferred: the range test runs each time the result is enumerated, so it
            // sees KnownAttributes as it is at that moment. Changing the set during that
            // enumeration throws InvalidOperationException. The half-open range keeps an ObjectId
            // equal to MODULE_ID_CALDATA and drops one equal to MODULE_ID_PRODUCTION. HashSet
            // gives no order guarantee, so results need not follow registration order.
            return KnownAttributes.Where(a => a.ObjectId >= eModuleId.MODULE_ID_CALDATA && a.ObjectId < eModuleId.MODULE_ID_PRODUCTION);
        }

        /// <summary>
        /// All registrations in this class happen here. Each call passes this registry, a module
        /// id, the constant's name as a literal string, the constant itself, a label and usually a
        /// layout text. Some calls set ReadSchema on the returned attribute, and two pass an extra
        /// trailing number.
        /// </summary>
        public ServicePortAttributeRegistry350()
        {
            #region HW Bit Module
            // The name argument is a hand-typed string, not nameof. Renaming a constant keeps
            // compiling but leaves the old text as the registered name, so both must be edited
            // together. The layout uses v_min_max_t without defining it anywhere in this text.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HW_BIT, "ATTRID_BATTMON_DIAG_DATA", ATTRID_BATTMON_DIAG_DATA, "Diag Data",
                @"
typedef struct {
    float    R_short;               /**< Filtered value of R using short filter constant _A */
    float    T_short;               /**< Filtered value of T using short filter constant _A */
    float    R_diff;                /**< R_short - R_long */
    float    T_diff;                /**< T_long - T_short */
    int32_t  acc_charge_counter;    /**< accumulated charge counter */
    v_min_max_t vbat_hourly;        /**< hourly min and max of vBat0 (in 0.1V) */
    v_min_max_t vbat_daily;         /**< daily min and max of vBat0 (in 0.1V) */
    v_min_max_t vbat_monthly;       /**< monthly min and max of vBat0 (in 0.1V) */
} _diag_data;  /**< Data struct used in battery monitoring, also used as diagnostics data from this module */
");

            #endregion

            #region Config Module

            // The layout is null here, while other entries pass "", "void" or no layout argument
            // at all. These are different values, so keep the same form when editing an entry.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CONFIG, "ATTRID_CONFIG_DIAG_DATA", ATTRID_CONFIG_DIAG_DATA, "Diag Data",
                null);

            #endregion

            #region Optical
            // Optical registrations are split across the constructor: DIAG, V_FILT and
            // SRC_LEVEL_GOL_PCT are added here and the rest further down. Where a call sits does
            // not change its module; the eModuleId argument does. The C comment line at the top of
            // this verbatim string is part of the layout text.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_DIAG", OPTICAL_ATTRIBUTE_DIAG, "Diag Data",
                @"
// TODO: Nested Parsing
typedef PACKED_STRUCT {
    uint32_t                    measurement_counter;    	/**< Number of optical measurements since boot */
    uint32_t                    valid_measurement_counter; 	/**< Number of valid optical measurements since boot */
    uint16_t                    diag_state;             	/**< Persistent diagnostic states */
    float methane_c_ppm_current;
	utils_f_statistics_t methane_c_ppm_daily;
	utils_f_statistics_t methane_c_ppm_monthly;
	float src_level_pct_current;
	utils_f_statistics_t src_level_pct_daily;
	utils_f_statistics_t src_level_pct_monthly;
} optical_diag_t;
");
            #endregion

            #region SYSTEMP
            // The #define and the comment line are characters of the schema string itself. A
            // verbatim literal keeps every newline, tab and space exactly as typed.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SYSTEMP, "SYSTEMP_ATTRID_STATISTICS", SYSTEMP_ATTRID_STATISTICS, "Diag Data",
                @"
// TODO: Nested Parsing
#define SYSTEMP_N_SOURCES 2U
typedef struct {
        float diag_current;
	    utils_f_statistics_t diag_daily;
	    utils_f_statistics_t diag_monthly;
    }systemp_data_t;
");
            #endregion

            #region Optical
            // The layout is a single float named v. The label "Diag Data" is shared by several
            // entries, so the label alone does not identify an attribute.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_V_FILT", OPTICAL_ATTRIBUTE_V_FILT, "Diag Data",
                @"float v");
            #endregion


            // A single float, registered under the optical module with the same "Diag Data" label
            // as the entries above.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_SRC_LEVEL_GOL_PCT", OPTICAL_ATTRIBUTE_SRC_LEVEL_GOL_PCT, "Diag Data",
                @"float greatest_of_latest");







            #region Service API
            // The module list is declared as a byte array with no fixed length, so its size comes
            // from the payload.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_API, "SERVICEPORT_API_ATTRID_MODULES"
                , SERVICEPORT_API_ATTRID_MODULES
                , "Modules", @"uint8_t module_ids[]");

            // The layout is a bare type name with no field name. Several later entries (the config
            // values, OPSTATE, the ultrasonic window) use the same short form.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_API, "SERVICEPORT_API_ATTRID_TICK",
                SERVICEPORT_API_ATTRID_TICK, "ServicePortTick", @"uint8_t");

            // The boot message is an open-ended char array, the same form the bootloader AppStart
            // entry uses.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_API, "SERVICEPORT_API_ATTRID_BOOT", SERVICEPORT_API_ATTRID_BOOT,
                "Boot", @"char msg[]");
            #endregion

            #region Bootloader
            // Reset and Ready share the bootloader_version char-array layout and differ only in id
            // (1 and 3) and label.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BOOTLOADER, "BOOTLOADER_ATTRIBUTE_RESET", BOOTLOADER_ATTRIBUTE_RESET,
                "Reset", @"char bootloader_version[]");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BOOTLOADER, "BOOTLOADER_ATTRIBUTE_APP_START", BOOTLOADER_ATTRIBUTE_APP_START,
                "AppStart", @"char msg[]");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BOOTLOADER, "BOOTLOADER_ATTRIBUTE_READY", BOOTLOADER_ATTRIBUTE_READY,
                "Ready", @"char bootloader_version[]");

            // The label "FW_INFO" does not match the constant's name. The record's three fields,
            // uint8_t location, uint32_t version and uint32_t crc, add up to 9 bytes with no
            // padding.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BOOTLOADER, "BOOTLOADER_ATTRIBUTE_VERSION_CRC", BOOTLOADER_ATTRIBUTE_VERSION_CRC,
                "FW_INFO", @"
typedef enum {
    fw_location_app = 0,
    fw_location_ee1 = 1,
    fw_location_ee3 = 2
} location_t;

typedef struct {
    uint8_t location; /* location_t enum currently not supported by GsTerm */
    uint32_t version;
    uint32_t crc;
} version_t;");
            #endregion

            #region Panic
            // Two fields: a uint8_t object id and a uint16_t line, 3 bytes when packed.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_PANIC, "SERVICEPORT_ATTRID_PANIC", SERVICEPORT_ATTRID_PANIC,
                "Panic", @"struct {
uint8_t objectId;
uint16_t line;
} panic_t");
            #endregion

            #region HAL
            // Heater and sleep info, like the RF message entries below, use the overload without a
            // layout argument. They get whatever that overload supplies rather than an explicit
            // null or "".
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_HEATER_INFO", SERVICEPORT_ATTRID_HEATER_INFO, "Heater Info");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_SLEEP_INFO", SERVICEPORT_ATTRID_SLEEP_INFO, "Sleep Info");
            // This verbatim string starts with a newline and keeps the leading indentation, unlike
            // entries whose text starts at column zero.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_PRESSURE", SERVICEPORT_ATTRID_PRESSURE, "Pressure", @"
            struct pressure_s {
                uint8_t status;
                uint16_t  value;
            } pressure_data;");
            // Both layouts are set on one attribute: the registration argument holds
            // eeprom_write_data, and ReadSchema is assigned on the attribute RegisterAttribute
            // returns. The two texts differ only in the struct name, so a field change has to be
            // made in both strings.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_EEPROM_ACCESS", SERVICEPORT_ATTRID_EEPROM_ACCESS, "EEPROM Access", @"
struct {
uint8_t page; /**< EEPROM Page */
uint8_t byte; /**< Offset into page */ 
uint8_t len;  /**< Number of bytes to write */
uint8_t data[]; /**< data to write - max 32 */
} eeprom_write_data").ReadSchema = @"struct {
uint8_t page; /**< EEPROM Page */
uint8_t byte; /**< Offset into page */ 
uint8_t len;  /**< Number of bytes to write */
uint8_t data[]; /**< data to write - max 32 */
} eeprom_read_data";

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_RF_MSG_RCVD", SERVICEPORT_ATTRID_RF_MSG_RCVD, "ModemMsg Rcvd");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_RF_MSG_SENT", SERVICEPORT_ATTRID_RF_MSG_SENT, "ModemMsg Sent");

            // Two uint8_t fields followed by one uint16_t and four int16_t values, 12 bytes with
            // no padding.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_BATTERY_INFO", SERVICEPORT_ATTRID_BATTERY_INFO, "BatteryInfo", @"
typedef struct {
  uint8_t  mode;
  uint8_t  ctrl;
  int16_t  charge;
  uint16_t conversion;
  int16_t  current;
  int16_t  voltage;
  int16_t  temperature;
} battery_all_registers_t;
");
            // An empty verbatim string @"" is the same value as "". It still differs from the null
            // and omitted forms used elsewhere.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_RF_ON_OFF", SERVICEPORT_ATTRID_RF_ON_OFF, "RF On/Off", @"");

            #endregion

            #region Diagnostics Module

            // The registered text declares five uint8_t fields and a uint32_t newest_id.
            // ReadSchema cuts the read side down to the single type byte. The _w and _r suffixes
            // on the struct names are part of the texts.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_DIAGNOSTICS, "DIAGNOSTICS_ATTRID_ENTRY_INFO", DIAGNOSTICS_ATTRID_ENTRY_INFO,
                "Read Index Info", @"
struct {
    uint8_t type;
    uint8_t count;
    uint8_t newest;
    uint8_t oldest;
    uint8_t  next_wr;
    uint32_t newest_id;
} diag_entry_index_w").ReadSchema = @"struct {
    uint8_t type;
} diag_entry_index_r";

            // The header fields total 11 bytes (4 + 4 + 2 + 1), followed by a type byte and a data
            // pointer in the wrapping struct. The layout text is the same whichever direction it
            // is used in.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_DIAGNOSTICS, "DIAGNOSTICS_ATTRID_APPEND", DIAGNOSTICS_ATTRID_APPEND,
                "Append Diag Entry", @"
typedef struct {
  uint32_t entry_id;  /**< Entry ID, start from 1 and increment by one for each new entry */
  uint32_t entry_tai; /**< TAI when entry was persisted, 0 if TAI unknown */
  uint16_t byte_count;/**< Total number of bytes in this entry (including size of this header). REVIEW: Do we want both byte and item count? Duplicate information, but potentially makes parsing and verificationeasier */
  uint8_t item_count; /**< Number of items in entry */
} diagnostics_header_t;
struct {
    uint8_t type;
    diagnostics_header_t header;
    uint8_t* pData; 
} diag_entry_data");

            // The registered layout is a bare byte array, and all the structure sits in
            // ReadSchema. There the entry-type enum holds 0 to 2 for the periodic types and 3 as
            // their count, which is why the snapshot type takes 4. The enum is followed by a
            // uint16_t index and a uint16_t offset.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_DIAGNOSTICS, "DIAGNOSTICS_ATTRID_READ", DIAGNOSTICS_ATTRID_READ,
                "Read Diag Entry", @"uint8_t entry_data[]").ReadSchema = @"
                    typedef enum  {
	                    DIAGNOSTICS_HOURLY_ENTRY       =0U, /**< Hourly entry type. Used as index */
	                    DIAGNOSTICS_DAILY_ENTRY        =1U, /**< Daily entry type. Used as index */
	                    DIAGNOSTICS_MONTHLY_ENTRY      =2U, /**< Monthly entry type. Used as index */
	                    DIAGNOSTICS_NUM_OF_ENTRY_TYPES =3U, /**< Number of entry types */
	                    DIAGNOSTICS_SNAPSHOT_ENTRY	   =4U	/**< Special entry type - used to read from RAM instead of from EEPROM */
                    } diagnostics_entry_type_t;
                    struct {
                        diagnostics_entry_type_t entry_type;
                        uint16_t index;
                        uint16_t offset;
                    } read_arg;";

            // Passes the text "void" for a wipe, while EVENTLOG_ATTRID_WIPE passes null for the
            // same kind of entry.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_DIAGNOSTICS, "DIAGNOSTICS_ATTRID_WIPE", DIAGNOSTICS_ATTRID_WIPE,
                "Wipe diag entries", @"void");

            // Three uint8_t counters, 3 bytes, registered under MODULE_ID_DIAGNOSTICS with id 17.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_DIAGNOSTICS, "DIAGNOSTICS_ATTRID_COUNTERS", DIAGNOSTICS_ATTRID_COUNTERS,
                "Counters", @"
typedef struct {
	uint8_t hourly; /**< Number of hourly attributes in diagnostics log. */
	uint8_t daily; /**< Number of hourly attributes in diagnostics log. */
	uint8_t monthly; /**< Number of hourly attributes in diagnostics log. */
} diagnostics_counters_t; ");
            #endregion

            #region SysClk
            // The label "SysClk" names the module rather than the RTC-second constant. The layout
            // is the bare type name safe_data_uint32_t.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SYS_CLK, "SYSCLK_ATTRIBUTE_RTC_SECOND", SYSCLK_ATTRIBUTE_RTC_SECOND,
                "SysClk", "safe_data_uint32_t");
            #endregion


            // This block has no #region, unlike its neighbours. All entries up to PFM_ATTRID_STATE
            // belong to MODULE_ID_SERVICE_APP, except ATTRID_COMM_MAC and the PFM entry, which
            // name their own modules.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_BOOT", APPLICATION_ATTRID_BOOT,
                "BootLoader", "void");
            // Both #defines are 64, so the record's fields total 64 + 4 + 4 + 64 + 4 = 140 bytes.
            // The first line of this verbatim string is a single space before the newline.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_VERSION", APPLICATION_ATTRID_VERSION,
                "Version", @" 
#define BOOTLOADER_TITLE_MAX_LEN 64
#define SW_TITLE_MAX_LEN 64
struct {
        char firmware_version[SW_TITLE_MAX_LEN];
        uint32_t sw_length;
        uint32_t sw_crc32;
        char bootloader_version [BOOTLOADER_TITLE_MAX_LEN];
		uint8_t version[4];
    } version_info;");
            // A PACKED_STRUCT of 4 + 1 + 7 + 1 + 2 + 2 = 17 bytes. The lot number length comes
            // from the #define in the same text.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_MCUID", APPLICATION_ATTRID_MCUID,
                "MCU Id", @"
#define HW_INFO_MCU_LOTNUM_SIZE 7U
typedef PACKED_STRUCT {
    uint32_t mcu_id;
    uint8_t  mcu_rev_ch, lotnum[HW_INFO_MCU_LOTNUM_SIZE], wafnum;
    uint16_t coordx;
    uint16_t coordy;
} hw_info_mcu_id_t;
");
            // A uint16_t serial number plus major and minor bytes, 4 bytes. The text ends with the
            // instance name version.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_HWID", APPLICATION_ATTRID_HWID,
                "HW Id", @"struct {
		uint16_t sn;
		uint8_t major;
		uint8_t  minor;
	} version;");
            // Same text as the next registration. Editing the MAC layout for one entry does not
            // change the other.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_MAC", APPLICATION_ATTRID_MAC,
                "MAC", "uint8_t mac[8];");
            // Although listed among the application entries, this one is registered under
            // MODULE_ID_COMMUNICATION with id 9.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_MAC", ATTRID_COMM_MAC,
                "MAC", "uint8_t mac[8];");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_RESET", APPLICATION_ATTRID_RESET,
                "Reset", "void");
            // MODULE_ID_INTEGRITY's SERVICEPORT_ATTRID_INTEGRITY_DATA carries its own copy of this
            // record. That copy's enum has a third, panic state, and each text is independent.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_INTEGRITY_DATA", APPLICATION_ATTRID_INTEGRITY_DATA,
                "Integrity", @"
typedef enum {
	INTEGRITY_STATE_NORMAL = SAFE_ENUM_1,
	INTEGRITY_STATE_ERROR  = SAFE_ENUM_2,
} integrity_state_t;

typedef struct {
    integrity_state_t state; /**< Integrity state */
    uint16_t hw_error;       /**< hw_bit status */
    uint32_t diag_status;    /**< WCI DIAG_STATUS */
} integrity_data_t;");
            // The struct body matches SENSOR_ATTRID_OUTPUT's text. This copy adds a brief comment
            // line, and the two strings must be kept in step by hand.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_SENSOROUTPUT", APPLICATION_ATTRID_SENSOROUTPUT,
                "Sensor", @"
/** \brief Sensor output data structure  */
typedef struct {
    safe_data_uint32_t      timestamp;                  /**< Timestamp (seconds after boot) */  
    safe_ai_pv_t            methane_100;                /**< Methane 0-100%LEL */
    safe_ai_pv_t            propane_100;                /**< Propane 0-100%LEL */
    uint32_t         	    diag_status;                /**< WCI DIAG_STATUS */
    float                   systemp_C;                  /**< Last measured system temperature (degrees Celsius) */
} sensor_output_t;");
            // The enum takes values 0 to 3, wrapped in a one-field struct named foo.
            // ATTRID_COMM_STATE holds its own communication_state_t text, in which value 3 has a
            // different name.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_COMMUNICATION", APPLICATION_ATTRID_COMMUNICATION,
                "Communication", @"
/** Communication States */
typedef enum {
    comm_state_normal = 0U,
    comm_state_radio_off = 1U,
    comm_state_awaiting_comm = 2U,
    comm_state_wait_contract = 3U
} communication_state_t;
typedef struct {
communication_state_t state;
} foo;");
            // A regular string with \r\n escapes, not a verbatim literal, so its line breaks are
            // CRLF whatever the file's own line endings. Verbatim texts take the file's line
            // endings instead. The six uint16_t fields total 12 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_SYSCLK", APPLICATION_ATTRID_SYSCLK,
                "Timestamps", "typedef struct {\r\n    uint16_t start;\r\n    uint16_t after_integrity;\r\n    uint16_t after_sensor;\r\n    uint16_t after_communication;\r\n    uint16_t after_serviceport;\r\n    uint16_t after_publish;\r\n} timestamps;");

            // Registered under MODULE_ID_PFM. The record is a uint8_t set_point and a uint16_t
            // crc, 3 bytes when packed.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_PFM, "PFM_ATTRID_STATE", PFM_ATTRID_STATE,
                "PFM State", @"
/*!
 * \brief Defines the program flow machine.                                                                                                                                                                                                                              
*/
struct {
  uint8_t set_point;
  uint16_t crc;
} pfm_machine;");
            #region Serviceport

            // Uses the overload without a layout argument, like the other subscribe-style and
            // command entries.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_UART, "SERVICEPORT_UART_ATTRID_SUBSCRIBE",
                SERVICEPORT_UART_ATTRID_SUBSCRIBE, "Subscribe");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_UART, "SERVICEPORT_UART_ATTRID_STATUS",
                SERVICEPORT_UART_ATTRID_STATUS, "UartStatus", @"uint8_t reason[2]");

            // This call and ATTRID_COMM_PROVISION are the only registrations here that pass a
            // number after the layout text, 2 here and 33 there. Its effect is decided by
            // RegisterAttribute.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SERVICE_UART, "SERVICEPORT_UART_ATTRID_OVERRIDE",
                SERVICEPORT_UART_ATTRID_OVERRIDE, "OVERRIDE", @"
typedef enum {
    NotConnected                = SAFE_ENUM_1, /**< Serviceport is not connected */
    Connected                   = SAFE_ENUM_2, /**< Serviceport is connected */
    ConnectedSensorOverride     = SAFE_ENUM_3  /**< Serviceport is connected - and we are preventing main loop from modifying the sensor state */
} serviceport_connect_status_t;
serviceport_connect_status_t status;
", 2);
            #endregion

            #region Event Log



            // Three uint16_t fields, 6 bytes. The struct in the text has no name; the string ends
            // at its closing brace.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_EVENTLOG, "EVENTLOG_ATTRID_COUNT", EVENTLOG_ATTRID_COUNT,
                "EventLogCount", @"struct {
	                    uint16_t count;
	                    uint16_t oldest_index;
	                    uint16_t latest_index;
                    }");
            // The record's fields total 32 bytes (4 + 4 + 1 + 1 + 1 + 20 + 1), the 20 coming from
            // the #define. ReadSchema narrows the read side to a single uint16_t index.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_EVENTLOG, "EVENTLOG_ATTRID_ENTRY", EVENTLOG_ATTRID_ENTRY,
                "EventLogEntry", @"
#define EVENTLOG_DATA_SIZE       20u  /**< Size of log  data */

typedef struct {
    uint32_t id;                        /**< event id */
    uint32_t time;                      /**< system time since last boot */
    uint8_t  level;                     /**< log level */
    uint8_t  src;                       /**< source of event, sub-system/component/... */
    uint8_t  code;                      /**< event code */
    uint8_t  data[EVENTLOG_DATA_SIZE];  /**< log data  */
    uint8_t  chksum;                    /**< checksum */
} eventlog_record_t;").ReadSchema = "uint16_t ev_index; /* Record to read... */";
            // The layout is null here, while the diagnostics wipe passes "void".
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_EVENTLOG, "EVENTLOG_ATTRID_WIPE", EVENTLOG_ATTRID_WIPE,
                "Wipe", null);

            #endregion


            #region Communication Module

            // The second registration carrying a trailing number, here 33. The text holds two byte
            // arrays and a char array.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_PROVISION", ATTRID_COMM_PROVISION,
                "Provision", @"
typedef struct {
	uint8_t networkID[2];
	uint8_t joinkey[16];
	char pDevice_tag[16];
} communication_provision_t;", 33);

            // Factory default, join status, contract status and F_APP_INIT reinit are all
            // registered without a layout argument.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_FACTORYDEFAULT", ATTRID_COMM_FACTORYDEFAULT,
                "FactDefault");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_JOINSTATUS", ATTRID_COMM_JOINSTATUS,
                "Join Status");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_CONTRACTSTATUS", ATTRID_COMM_CONTRACTSTATUS,
                "Contract Status");
            // Seven uint32_t counters, 28 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_RX_DIAG", ATTRID_COMM_RX_DIAG,
                "RX Diag", @"typedef struct {
  uint32_t crc_errcnt;
  uint32_t size_errcnt;
  uint32_t flushbuffer_errcnt;
  uint32_t timeout_errcnt;
  uint32_t cts_errcnt;
  uint32_t dropped_bytes;
  uint32_t broken_msgs;
} rx_diag_t;");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_F_APP_INIT", ATTRID_COMM_F_APP_INIT,
                "Re-Init F_Application");

            // An enum from 0 to 5 wrapped in a one-field struct foo, the same pattern as
            // APPLICATION_ATTRID_COMMUNICATION.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_PROVISION_STATE", 
                ATTRID_COMM_PROVISION_STATE, "ProvisionState", @"/** Provisioning conversation steps */
typedef enum {
	networkid = 0U,
	security_mgr=1U,
	join_key=2U,
	tag_name=3U,
	join_command=4U,
	provision_complete=5U
} provisoning_steps_t;
typedef struct {
    provisoning_steps_t step;
} foo;");
            // The size of the BOOL field is not given in this text, so the record's byte total
            // cannot be read from it alone. The trailing enum typedef is part of the same string.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_STATE", ATTRID_COMM_STATE,
                "Internal state", @"
typedef struct {
  /* communication_state_t */ uint8_t state;
  BOOL change_gateway_type;  
  /* communication_provision_t  provision */
    uint8_t networkID[2];
    uint8_t joinkey[16];
    char    tag[16];
} communication_data_t;

/** Communication States */
typedef enum {
    comm_state_normal = 0U,
    comm_state_radio_off = 1U,
    comm_state_awaiting_comm = 2U,
    comm_state_service_port = 3U
} communication_state_t;
");
            // The enum runs 0 to 6. It is followed by three uint8_t ids and an open payload array,
            // so the request length depends on the payload.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_DMAP_ACCESS", ATTRID_COMM_DMAP_ACCESS,
                "DMAP Access", @"

/**\name ASL Service Types (12.23.1.4)
 * \anchor isa100_service_types
 *   type: Unsigned5
 * @{
 */
typedef enum {
ASL_SERVICE_PUBLISH       = 0U,
ASL_SERVICE_ALERT_REPORT  = 1U,
ASL_SERVICE_ALERT_ACK     = 2U,
ASL_SERVICE_READ          = 3U,
ASL_SERVICE_WRITE         = 4U,
ASL_SERVICE_EXECUTE       = 5U,
ASL_SERVICE_TUNNEL        = 6U
} asl_service_type_t;
/**@}*/

typedef struct {
    asl_service_type_t asl_service;    /**< One of the \ref isa100_service_types */
    uint8_t src_obj_id;     /**< The source object id */
    uint8_t dst_obj_id;     /**< The destination object id */
    uint8_t attribute_method_id;   /**< The attribute id (Read/Write access); or method id for execute */
    uint8_t pPayload[];   /**< The DMAP Access payload - max 32 bytes*/
} dmap_access_t;");
            // Two uint8_t fields, 2 bytes. The value ranges appear in the text's own comments.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_RF_TEST_MODE", ATTRID_RF_TEST_MODE,
                "RF Test Mode", @"typedef struct {
  uint8_t mode; /* 0,1,2,3,4 */
  uint8_t rf_channel; /* 0..15 */
} rf_test_data_t;");
            // wci_diag_status_t is not defined in this text or any other here, so the hourly,
            // daily and monthly fields have no size that can be read from it.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_DIAG_STATUS", ATTRID_COMM_DIAG_STATUS,
                "DIAG_STATUS", @"
/** Device's DIAG_STATUS, reported to Diagnostics module */
typedef struct { //TODO: This is not one-to-one with the code.
        wci_diag_status_t hourly;
        wci_diag_status_t daily;
        wci_diag_status_t monthly;
        uint8_t  publish_factor;
    } comm_device_diag_data_t;
");

            #region Radio Modem API

            // This region sits inside the Communication Module region, but the calls use
            // MODULE_ID_RADIO_MODEM_API. The packed record is 2 + 1 + 1 = 4 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_RADIO_MODEM_API, "ATTRID_JOIN_COUNTER", ATTRID_JOIN_COUNTER,
                "JOIN_COUNTER", @"    
static PACKED_STRUCT {
    uint16_t join_counter;
    uint8_t  routing_mode;
    int8_t   link_quality;
} _radio_modem_diag_data;
");
            // Repeats the last two fields of the join-counter record, routing_mode and
            // link_quality, as a 2-byte struct.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_RADIO_MODEM_API, "ATTRID_CONNECTION_PARAMS", ATTRID_CONNECTION_PARAMS,
                "CONNECTION_PARAMS", @"
struct {
    uint8_t  routing_mode;
    int8_t   link_quality;
} _connection_params;");
            #endregion
            #endregion

            #region ISA100
            // Both ISA100 entries pass a null layout. The label "CONSENTRATOR" matches its
            // constant's spelling.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ISA100, "ATTRID_ISA100_DISPERSION", ATTRID_ISA100_DISPERSION,
                "DISPERSION", null);
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ISA100, "ATTRID_ISA100_CONSENTRATOR", ATTRID_ISA100_CONSENTRATOR,
                "CONSENTRATOR", null);

            #endregion

            #region Communication Config Module

            // Labels in this block are padded with spaces to 18 characters, the length of
            // "BLINDSPOT_SETTINGS". For example, "JOIN_FREQ" (9) gets 9 spaces. Trimming them
            // changes the label strings.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_JOIN_FREQ",
                ATTRID_COMM_JOIN_FREQ, "JOIN_FREQ         ", "uint8_t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_CONTRACT_FREQ",
                ATTRID_COMM_CONTRACT_FREQ, "CONTRACT_FREQ     ", "uint8_t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_GATEWAY",
                ATTRID_COMM_GATEWAY, "GATEWAY           ", "uint8_t");
            // The vendor id is a uint32_t, and the model id and device revision are uint16_t.
            // These widths match wci_vendor_id, wci_model_id and wci_device_rev in the
            // ATTRID_COMM_CONFIG record.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_VENDOR_ID",
                ATTRID_COMM_VENDOR_ID, "VENDOR_ID         ", "uint32_t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_MODEL_ID",
                ATTRID_COMM_MODEL_ID, "MODEL_ID          ", "uint16_t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_DEVICE_REVISION",
                ATTRID_COMM_DEVICE_REVISION, "DEVICE_REVISION   ", "uint16_t");
            // Registered ahead of PUBLISH_FACTOR (9) although its id is 16. Call order has no
            // effect on the ids.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_BLINDSPOT_SETTINGS",
                ATTRID_COMM_BLINDSPOT_SETTINGS, "BLINDSPOT_SETTINGS", "uint16_t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_PUBLISH_FACTOR",
                ATTRID_COMM_PUBLISH_FACTOR, "PUBLISH_FACTOR    ", "uint8_t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_RECONNECT_FACTOR",
                ATTRID_COMM_RECONNECT_FACTOR, "RECONNECT_FACTOR  ", "uint8_t");
            // Every field is a uint8_t or a uint8_t array. That gives 1 + 1 + 1 + 2 + 2 + 2 + 4 +
            // 2 = 15 bytes with no padding.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_FPARAM",
                ATTRID_COMM_FPARAM, "FPARAM            ", @"
typedef struct {
    uint8_t ipar0;
    /* fparam_t fparam;
       expanded in array 
       of bytes. */
    uint8_t flag1;
    uint8_t flag2;
    uint8_t source[2];
    uint8_t destination[2];
    uint8_t wd_time[2];
    uint8_t iparcrc[4];
    uint8_t fcrc[2];
} fconfig_data_t;");

            // Gathers the single-value config entries into one record: join, contract and gateway
            // bytes, the blindspot uint16_t, the publish and reconnect factors, a float, the WCI
            // ids, the three timeouts and a crc. Changing a field's width means updating both this
            // text and the matching single-value entry.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_CONFIG"
                , ATTRID_COMM_CONFIG, "Configuration", @"
struct {
    uint8_t join_request_frequency;     /**< The frequency in which to check network join status */
    uint8_t contract_request_frequency; /**< The frequency in which to check communication contract status */
    uint8_t gateway_type;               /**< The type of gateway we're communicating with */
    uint16_t blindspot_settings;        /**< Blindspot settings Must not be moved. Upgrade from FW3.0 requires that these 2 bytes replace
     	 	 	 	 	 	 	 	 	 	 the now obsolete profisafe_factor and repeat_factor*/
    uint8_t publish_factor;             /**< Factor of the publish rate in when to publish non-safe data. */
    uint8_t reconnect_factor;           /**< Factor of the repeat rate in when to reset the translator and re-connect profisafe sequence. */
    float asap_threshold;

    uint32_t wci_vendor_id;
    uint16_t wci_model_id;
    uint16_t wci_device_rev;

    uint16_t max_wait_comm_time0;  /**< max wait time to communication first time */
    uint16_t max_wait_comm_time;   /**< max wait time to communication normally */
    uint16_t max_radio_off_time;   /**< max radio off time */

    uint16_t crc;
} communication_config_t;");

            // The three uint16_t fields are the three timeout fields of communication_config_t, 6
            // bytes. The struct in the text has no name.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_COMMUNICATION_CONFIG, "ATTRID_COMM_TIMEOUT",
                ATTRID_COMM_TIMEOUT, "TIMEOUT           ", @"typedef struct {
                uint16_t max_wait_comm_time0;
                uint16_t max_wait_comm_time;
                uint16_t max_radio_off_time;
            } ");
            #endregion

            #region Sensor Module

            // The text uses sensor_output_t, optical_output_data_t, caldata_info_t and other types
            // without defining them. sensor_output_t and caldata_info_t are written out only in
            // the SENSOR_ATTRID_OUTPUT and SENSOR_ATTRID_CALINFO texts.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_INTERNALS",
                SENSOR_ATTRID_INTERNALS, "Internals", @"/** \brief Sensor internal data structure */
typedef struct {
    sensor_output_t                 out_data;                       /**< \brief Main sensor output */
    sensor_output_t                 last_valid_data;                /**< Last valid data, may differ from \ref out_data when recent data are invalid */
    sensor_output_t                 last_measured_data;             /**< Output based on most recent optical measurement. Will be transfered to \ref last_valid_data if valid. */

    uint16_t                        last_us_meas_status;            /**< Measurement status from most recent ultrasonic measurement */

    optical_output_data_t           last_optical_meas;              /**< Last optical measurement output */
    BOOL                            optical_measured_on_this_tick;  /**< True if a call was made to \ref optical_measure on this tick */

    sensor_operating_t              operating_mode;                 /**< \brief Off, safe, or normal */
    sensor_operating_t              operating_state;                /**< \brief Off, safe, or normal */
    sensor_meas_mode_t              meas_mode;                      /**< \brief Auto or optical */
    sensor_meas_state_t             meas_state;                     /**< \brief Ultrasonic or optical */

    safe_data_uint8_t               min_optical_interval;           /**< Current minimum time between two optical measurements */
    safe_data_uint16_t              max_optical_interval;           /**< Current maximum time between two optical measurements */
    uint8_t                         min_optical_interval_desired;   /**< Desired minimum time between two optical measurements */
    uint16_t                        max_optical_interval_desired;   /**< Desired maximum time between two optical measurements */

    uint32_t                        diagnostic_bits;                /**< Extended diagnostics.*/
    uint32_t                        power_failure_timer;            /**<*/
    uint32_t                        heater_test_timer;              /**<*/

    safe_data_uint8_t               state_flags;                    /**< Persistent states, see \ref sensor_internal_state_flags */

    caldata_info_t                  calinfo;                        /**< Calibration data info */
} sensor_internal_data_t;");


            // CalInit passes "void". Like the application BOOT and RESET entries, it has no
            // payload layout.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_CALINIT",
                SENSOR_ATTRID_CALINIT, "CalInit", @"void");
            // One sensor_operating_t field. No text registered here defines that type.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_OPMODE",
                SENSOR_ATTRID_OPMODE, "OpMode", @"sensor_operating_t op_mode;");
            // Identical to the SP_ATTRID_CALDATA_INFO text under MODULE_ID_CALDATA. The record is
            // a uint16_t id, the source enum and two 4-byte version arrays.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_CALINFO",
                SENSOR_ATTRID_CALINFO, "CalInfo", @"
#define CALDATA_SWVER_LENGTH    4U /**< \brief 4 bytes to identify logging and processing sw */

/** \brief Calibration source */
typedef enum {
    caldata_source_none             = SAFE_ENUM_0,      /**< No calibration */
    caldata_source_production       = SAFE_ENUM_1,      /**< Processed and stored during production */
    caldata_source_autogenerated    = SAFE_ENUM_2,      /**< Autogenerated and non-safe - used for testing purposes only */
    caldata_source_autoconverted    = SAFE_ENUM_3       /**< Autoconverted from v2 calibration values when upgrading software */
} caldata_source_t;

/** \brief Calibration info struct. */
typedef struct {
    uint16_t id;                                /**< \brief Unique id in combination with serial number.  */
    caldata_source_t source;                    /**< \brief Source of calibration data, see \ref caldata_source_t */
    uint8_t log_sw_ver[CALDATA_SWVER_LENGTH];   /**< \brief SW version of calibration firmware used for autocalibration and logging */
    uint8_t proc_sw_ver[CALDATA_SWVER_LENGTH];  /**< \brief SW version of data processing program used to calculate calibration coefficients */
} caldata_info_t;
");

            // From 2 upward the status #defines are powers of two, so one uint8_t can hold several
            // at once. A status of 12 has both the 4 and 8 bits set.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_CALSTATUS",
                SENSOR_ATTRID_CALSTATUS, "CALSTATUS", @"

#define CAL_TOOLS_STATUS_OK                   0U
#define CAL_TOOLS_STATUS_ERROR                1U
#define CAL_TOOLS_STATUS_NONSAFE              2U /**< Used for test/autogenerated calibration data */
#define CAL_TOOLS_STATUS_CNVFAIL_TEMPERATURE  4U
#define CAL_TOOLS_STATUS_CNVFAIL_SENSITIVITY  8U
#define CAL_TOOLS_STATUS_CNVFAIL_READERROR   16U
#define CAL_TOOLS_STATUS_CNVFAIL_SRCMODEL    32U
uint8_t status;");

            // OPSTATE uses the bare type name, while OPMODE adds a field name to the same type.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_OPSTATE",
                SENSOR_ATTRID_OPSTATE, "OPSTATE", "sensor_operating_t");

            // The enum has two members. Its text is followed by the field declaration meas_state.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_MEAS_STATE",
                SENSOR_ATTRID_MEAS_STATE, "MEAS_STATE", @"
/** \brief Measuring states */
typedef enum {
    SENSOR_MEAS_STATE_ULTRASONIC = SAFE_ENUM_1,
    SENSOR_MEAS_STATE_OPTICAL = SAFE_ENUM_2
} sensor_meas_state_t;
sensor_meas_state_t meas_state;
");

            // The struct body matches APPLICATION_ATTRID_SENSOROUTPUT's text.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_OUTPUT",
                SENSOR_ATTRID_OUTPUT, "Output", @"
typedef struct {
    safe_data_uint32_t      timestamp;                  /**< Timestamp (seconds after boot) */  
    safe_ai_pv_t            methane_100;                /**< Methane 0-100%LEL */
    safe_ai_pv_t            propane_100;                /**< Propane 0-100%LEL */
    uint32_t         	    diag_status;                /**< WCI DIAG_STATUS */
    float                   systemp_C;                  /**< Last measured system temperature (degrees Celsius) */
} sensor_output_t;
");

            // The single safe_data_uint32_t field reuses the type named in
            // SYSCLK_ATTRIBUTE_RTC_SECOND.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_TIMESTAMP",
                SENSOR_ATTRID_TIMESTAMP, "Timestamp", @"safe_data_uint32_t timestamp;");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_SYSTEMP_C",
                SENSOR_ATTRID_SYSTEMP_C, "Systemp (C)", @"float systemp_C");

            // A bare uint8_t, unlike the ultrasonic and optical init statuses, which list their
            // values as #defines.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_SYSTEMP_INIT_STATUS",
                SENSOR_ATTRID_SYSTEMP_INIT_STATUS, "SYSTEMP_INIT_STATUS", @"uint8_t");

            // The error #defines are shifted bits 1 to 3, with bit 0 unused. A status of 10 (2 +
            // 8) has the init and measurement bits set.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_US_INIT_STATUS",
                SENSOR_ATTRID_US_INIT_STATUS, "US_INIT_STATUS", @"
#define ULTRASONIC_ERROR_NONE          0U       /**< \brief All is well */
#define ULTRASONIC_ERROR_INIT          (1U<<1)
#define ULTRASONIC_ERROR_CAL           (1U<<2)  /**< \brief Calibration data error */
#define ULTRASONIC_ERROR_MEAS          (1U<<3)  /**< \brief Error in ultrasonic_meas */
uint8_t us_init_status;");

            // These #defines are plain values 0 to 2, not shifted bits like the ultrasonic status.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_OS_INIT_STATUS",
                SENSOR_ATTRID_OS_INIT_STATUS, "OS_INIT_STATUS", @"
#define OPTICAL_INIT_OK                     0U
#define OPTICAL_INIT_CALIB_ERROR            1U
#define OPTICAL_INIT_MEAS_ERROR             2U
uint8_t os_init_status;");

            // Three uint32_t counters, 12 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_DIAG_COUNTERS",
                SENSOR_ATTRID_DIAG_COUNTERS, "DIAG_COUNTERS", @"typedef struct {
	uint32_t ultrasonic_triggers;			/**< Number of ultrasonic triggers since boot */
	uint32_t transitions_to_normal_state;	/**< Number of transitions to normal state since boot */
	uint32_t power_failures;				/**< Number of power failures since boot */
} sensor_diag_counters_t;");

            // One uint32_t, the same width as the diagnostic_bits field in the INTERNALS text.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_SENSOR, "SENSOR_ATTRID_DIAG_BITS",
                SENSOR_ATTRID_DIAG_BITS, "DIAG_BITS", @"uint32_t diagnostic_bits");
            #endregion

            #region Optical
            // OUT, like RAW and ultrasonic INTERNALS, is registered without a layout argument.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_OUT",
                OPTICAL_ATTRIBUTE_OUT, "OUT");

            // One uint32_t timestamp. The optical timestamp is a plain uint32_t, while the sensor
            // one uses safe_data_uint32_t.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_TIMESTAMP",
                OPTICAL_ATTRIBUTE_TIMESTAMP, "Timestamp", @"uint32_t timestamp; /**< \brief timestamp of latest measurement (regardless validity) */");

            // V_M and V_P each carry one float. They differ only in id (33 and 34) and field name.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_V_M",
                OPTICAL_ATTRIBUTE_V_M, "V_M", @"float v_m; /**< \brief sensor independent relative modulation, suitable for methane calculations */");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_V_P",
                OPTICAL_ATTRIBUTE_V_P, "V_P", @"float v_p; /**< \brief sensor independent relative modulation, suitable for heavier HC calculations */");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_SRC_LEVEL_PCT",
                OPTICAL_ATTRIBUTE_SRC_LEVEL_PCT, "SRC_LEVEL_PCT", @"float src_level_pct;");

            // The _0 and _1 registrations pass character-for-character identical texts.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_GAS_C_PPM_0",
                OPTICAL_ATTRIBUTE_GAS_C_PPM_0, "GAS_C_PPM_0", @"float gas_c_ppm; /**< \brief extended range, no deadband */");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_GAS_C_PPM_1",
                OPTICAL_ATTRIBUTE_GAS_C_PPM_1, "GAS_C_PPM_1", @"float gas_c_ppm; /**< \brief extended range, no deadband */");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_GAS_PV_0",
                OPTICAL_ATTRIBUTE_GAS_PV_0, "GAS_PV_0", @"ai_pv_t gas_c_pclel;    /**< \brief deadband, 0-[range]%LEL, with status byte */");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_GAS_PV_1",
                OPTICAL_ATTRIBUTE_GAS_PV_1, "GAS_PV_1", @"ai_pv_t gas_c_pclel;    /**< \brief deadband, 0-[range]%LEL, with status byte */");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_OPTICAL, "OPTICAL_ATTRIBUTE_RAW",
                OPTICAL_ATTRIBUTE_RAW, "RAW");

            #endregion

            #region Ultrasonics
            // Registered without a layout argument.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ULTRASONIC, "ULTRASONIC_ATTRIBUTE_INTERNALS",
                ULTRASONIC_ATTRIBUTE_INTERNALS, "INTERNAL");

            // Four floats and a uint16_t, 18 bytes of fields.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ULTRASONIC, "ULTRASONIC_ATTRIBUTE_OUT",
                ULTRASONIC_ATTRIBUTE_OUT, "OUT", @"/** \brief Ultrasonic sensor output */
typedef struct {
    float air_temperature_K;
    float propagation_time_filt_us;         /**< Filtered time of flight in microseconds */
    float m_ppmch4;                         /**< Deviation from standard average molecular mass, in ppm methane equivalents*/
    float m_filt_ppmch4;                    /**< Filtered m */
    uint16_t meas_status;                   /**< Status bits, see above*/
} ultrasonic_output_t;");

            // Two uint16_t durations, 4 bytes. The text keeps its uneven indentation because it is
            // verbatim.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ULTRASONIC, "ULTRASONIC_ATTRIBUTE_TIMING",
                ULTRASONIC_ATTRIBUTE_TIMING, "TIMING", @"static struct {
    uint16_t                    measurement_time_us;    /**< Measurement sequence duration, microseconds */
        uint16_t calculation_time_us;    /**< Calculation/filtering sequence duration, microseconds */
    }
    _diagnostics;");

            // The window center and half-width are bare float layouts under ids 18 and 19.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ULTRASONIC, "ULTRASONIC_ATTRIBUTE_WINDOW_CENTER",
                ULTRASONIC_ATTRIBUTE_WINDOW_CENTER, "WINDOW_CENTER", "float");

            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_ULTRASONIC, "ULTRASONIC_ATTRIBUTE_WINDOW_HALFWIDTH",
                ULTRASONIC_ATTRIBUTE_WINDOW_HALFWIDTH, "WINDOW_HALFWIDTH", "float");
            #endregion

            #region IR SRC
            // A single status byte. The resistance and last-used entries below are a float and a
            // uint16_t.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_IRSRC, "IRSRC_ATTRID_INIT_STATUS",
                IRSRC_ATTRID_INIT_STATUS, "INIT_STATUS", "uint8_t status;");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_IRSRC, "IRSRC_ATTRID_OPERATING_RESISTANCE_OHM",
                IRSRC_ATTRID_OPERATING_RESISTANCE_OHM, "OPERATING_RESISTANCE_OHM", @"float                   operating_resistance_ohm;");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_IRSRC, "IRSRC_ATTRID_LAST_TIME_USED_MS",
                IRSRC_ATTRID_LAST_TIME_USED_MS, "LAST_TIME_USED_MS", @"uint16_t                last_time_used_ms;");

            #endregion

            #region CalData
            // Same text as SENSOR_ATTRID_CALINFO. Being under MODULE_ID_CALDATA puts it inside the
            // range SubsystemAttributes returns for "sensor".
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "SP_ATTRID_CALDATA_INFO",
                SP_ATTRID_CALDATA_INFO, "CalData", @"
#define CALDATA_SWVER_LENGTH    4U /**< \brief 4 bytes to identify logging and processing sw */

/** \brief Calibration source */
typedef enum {
    caldata_source_none             = SAFE_ENUM_0,      /**< No calibration */
    caldata_source_production       = SAFE_ENUM_1,      /**< Processed and stored during production */
    caldata_source_autogenerated    = SAFE_ENUM_2,      /**< Autogenerated and non-safe - used for testing purposes only */
    caldata_source_autoconverted    = SAFE_ENUM_3       /**< Autoconverted from v2 calibration values when upgrading software */
} caldata_source_t;

/** \brief Calibration info struct. */
typedef struct {
    uint16_t id;                                /**< \brief Unique id in combination with serial number.  */
    caldata_source_t source;                    /**< \brief Source of calibration data, see \ref caldata_source_t */
    uint8_t log_sw_ver[CALDATA_SWVER_LENGTH];   /**< \brief SW version of calibration firmware used for autocalibration and logging */
    uint8_t proc_sw_ver[CALDATA_SWVER_LENGTH];  /**< \brief SW version of data processing program used to calculate calibration coefficients */
} caldata_info_t;
");
            // Labels in this block are padded to 20 characters, the length of
            // "CALDATA_OPTICAL_MEAS". The record is five one-byte fields, 5 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "CALDATA_SP_GROUP_ATTR_OFFSET0",
                CALDATA_SP_GROUP_ATTR_OFFSET0, "CALDATA_SYSTEMP     ", @"typedef struct systemp_model1_s {
    uint8_t model_id;
    uint8_t method_id;
    int8_t correction_8ths_degC;
    int8_t lower_range_degC;
    int8_t upper_range_degC;
} systemp_model1_t;");

            // Offset 1 has an empty layout string.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "CALDATA_SP_GROUP_ATTR_OFFSET1",
                CALDATA_SP_GROUP_ATTR_OFFSET1, "CALDATA_IRSRC       ", @"");
            // Three one-byte fields, 3 bytes. The third is a signed millisecond adjustment.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "CALDATA_SP_GROUP_ATTR_OFFSET2",
                CALDATA_SP_GROUP_ATTR_OFFSET2, "CALDATA_OPTICAL_MEAS", @"/** \brief Default calibration model struct */
typedef struct optical_meas_model1_s {
    uint8_t model_id;
    uint8_t method_id;
    int8_t src_time_adj_ms;
} optical_meas_model1_t;");

            // One byte plus two floats, 9 bytes when packed.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "CALDATA_SP_GROUP_ATTR_OFFSET3",
                CALDATA_SP_GROUP_ATTR_OFFSET3, "CALDATA_OPTICAL_DIAG", @"
/** \brief Calibration model struct */
typedef struct optical_diag_model1_s {
    uint8_t model_id;
    float cg_cap_idle;
    float cg_cap_delta;
} optical_diag_model1_t;");

            // Three bytes, a four-float array sized by the #define and eight more floats, 3 + 16 +
            // 32 = 51 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "CALDATA_SP_GROUP_ATTR_OFFSET4",
                CALDATA_SP_GROUP_ATTR_OFFSET4, "CALDATA_OPTICAL_CALC", @"
#define OPTICAL_CALC_SRC_FUN_NCOEFF 4U

/** \brief Default calibration model struct */
typedef struct optical_calc_model2_s {
    uint8_t model_id;
    uint8_t method_id;
    uint8_t src_fun_of;
    float src_fun_poly[OPTICAL_CALC_SRC_FUN_NCOEFF];
    float r_z0;
    float r_zT;
    float a_m0;
    float a_mT;
    float b_m;
    float a_p0;
    float a_pT;
    float b_p;
} optical_calc_model2_t;");

            // Two bytes, a uint16_t and a float, 8 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_CALDATA, "CALDATA_SP_GROUP_ATTR_OFFSET5",
                CALDATA_SP_GROUP_ATTR_OFFSET5, "CALDATA_ULTRASONIC  ", @"
/* Default calibration model struct */
typedef struct us_cal_model1_s {
    uint8_t model_id;
    uint8_t method_id;
    uint16_t trigger_level_dacu;
    float kmd2;
} us_cal_model1_t;");


            #endregion

            #region Heater

            // Modes, data and params all pass empty layout strings. Only ACCUMULATED_TIME_S and
            // TRANSITION_COUNTERS describe a layout.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HEATER, "HEATER_SP_ATTRID_MODE_INNER",
                HEATER_SP_ATTRID_MODE_INNER, "MODE_INNER", @"");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HEATER, "HEATER_SP_ATTRID_MODE_OUTER",
                HEATER_SP_ATTRID_MODE_OUTER, "MODE_OUTER", @"");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HEATER, "HEATER_SP_ATTRID_DATA",
                HEATER_SP_ATTRID_DATA, "DATA", @"");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HEATER, "HEATER_SP_ATTRID_PARAMS",
                HEATER_SP_ATTRID_PARAMS, "PARAMS", @"");
            // One float named accumulated_time.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HEATER, "HEATER_SP_ATTRID_ACCUMULATED_TIME_S",
                HEATER_SP_ATTRID_ACCUMULATED_TIME_S, "ACCUMULATED_TIME_S", "float accumulated_time");
            // Three uint32_t counters, 12 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_HEATER, "HEATER_SP_ATTRID_TRANSITION_COUNTERS",
                HEATER_SP_ATTRID_TRANSITION_COUNTERS, "TRANSITION_COUNTERS", @"typedef struct {
	uint32_t idle_to_alert;		/**< Counter for transitions from idle to alert state */
	uint32_t to_active;			/**< Counter for transitions to active state */
	uint32_t timeouts;			/**< Counter for timeouts from active state */
} transition_stats_t;");
            #endregion

            #region Integrity

            // Its enum has three states, one more than the copy under
            // APPLICATION_ATTRID_INTEGRITY_DATA. The record is the state, a uint16_t hw_error and
            // a uint32_t diag_status.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_INTEGRITY, "SERVICEPORT_ATTRID_INTEGRITY_DATA",
                SERVICEPORT_ATTRID_INTEGRITY_DATA, "data", @"
/**
 * \brief the integrity states
 */
typedef enum {
	INTEGRITY_STATE_NORMAL = SAFE_ENUM_1,
	INTEGRITY_STATE_ERROR  = SAFE_ENUM_2,
	INTEGRITY_STATE_PANIC  = SAFE_ENUM_3
} integrity_state_t;

typedef struct {
    integrity_state_t state; /**< Integrity state */
    uint16_t hw_error;      /**<  hw_bit status */
    uint32_t diag_status;   /**< WCI DIAG_STATUS */
} integrity_data_t;");

            #endregion

            #region Battery Monitor

            // Each battery entry names its single field t. Percent left is one byte, and days and
            // mAh left are uint16_t.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BATTMON, "SERVICEPORT_ATTRID_BATT_PC_LEFT",
                SERVICEPORT_ATTRID_BATT_PC_LEFT, "Battery % Left", "uint8_t t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BATTMON, "SERVICEPORT_ATTRID_BATT_DAYS_LEFT",
                SERVICEPORT_ATTRID_BATT_DAYS_LEFT, "Battery Days Left", "uint16_t t");
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BATTMON, "SERVICEPORT_ATTRID_BATT_mAh_LEFT",
                SERVICEPORT_ATTRID_BATT_mAh_LEFT, "Battery mAh Left", "uint16_t t");
            // ReadSchema narrows the read side to a one-byte slot number. The registered layout is
            // a uint16_t value.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_BATTMON, "SERVICEPORT_ATTRID_BATT_READACCU",
                SERVICEPORT_ATTRID_BATT_READACCU, "Read Accumulator", "uint16_t ValuemAh").ReadSchema = "uint8_t slotnr";

            // Sits inside the Battery Monitor region but is registered under MODULE_ID_INTEGRITY.
            // Its uint16_t matches the width of hw_error in integrity_data_t.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_INTEGRITY, "INTEGRITY_ATTRIBUTE_IGNORE_HW_ERROR",
                INTEGRITY_ATTRIBUTE_IGNORE_HW_ERROR, "IGNORE_HW_ERROR", "uint16_t t");

            #endregion
            #region Fault Insertion

            // Here ReadSchema uses \r\n escapes and takes two bytes, an object id and an attribute
            // id. The registered layout is a uint16_t address.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_INTGRTY_FAULTINSERT, "SW_FAULT_ATTRIBUTE_ADDRESS",
                SW_FAULT_ATTRIBUTE_ADDRESS, "Address", @"uint16_t address;").ReadSchema = "uint8_t object_id;\r\nuint8_t attribute_id;";
            // The header before the data array is 2 + 2 + 2 + 1 = 7 bytes. byte_count gives the
            // length of the data that follows.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_INTGRTY_FAULTINSERT, "SW_FAULT_ATTRIBUTE_RAM",
                SW_FAULT_ATTRIBUTE_RAM, "RAM", @"
/**
* Payload definition for SW_FAULT_ATTRIBUTE_RAM
* Used to configure a DMA-transfer that is triggered by a hardware timer
*/
typedef struct {
    uint16_t write_count;           /**< Number of times the provided data will be written, 0 means infinite */
    uint16_t time_between_writes;   /**< Number of timer ticks between each DMA transfer */
    uint16_t address;               /**< The address we want to write to */
    uint8_t byte_count;             /**< The number of bytes to write  */
    uint8_t data[];
} ram_write_header_t;");

            // Five uint32_t counters, 20 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_INTGRTY_FAULTINSERT, "SW_FAULT_ATTRIBUTE_COUNTERS",
                SW_FAULT_ATTRIBUTE_COUNTERS, "Counters", @"
/** \brief Fault insertion counters
* \ref SW_FAULT_ATTRIBUTE_COUNTERS
*/
struct {
    uint32_t requested_write_count;     /**< Number of DMA transfers to perform */
    uint32_t dma0_isr_count;            /**< How many DMA transfers have completed */
    uint32_t dma0_err_count;            /**< How many DMA errors have occured */
    uint32_t tcc0_err_count;            /**< How many TCC0 Errors have occured */
    uint32_t tcc1_ovf_count;            /**< How many TCC1 Overflows have occured, i.e. how many PFM fault insertions */
} counters;");
            // Two uint16_t tick counts and a set_point byte, 5 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_INTGRTY_FAULTINSERT, "SW_FAULT_ATTRIBUTE_PFM",
                SW_FAULT_ATTRIBUTE_PFM, "PFM", @"
typedef struct {
    uint16_t time_before_interrupt; /**< Number of timer ticks after message reception before fault insertion will enter ISR context, thus blocking normal program flow  */
    uint16_t time_delay_in_ISR;     /**< Number of timer ticks the fault insertion will spend inside the ISR context - emulate stuck code/too slow code */
    uint8_t set_point;              /**< The value to call into PFM \ref pfm_transition with. If set_point==0xFF, no call to pfm_transition will be made... */
} pfm_fault_t;");
            #endregion
            #region Memtest
            // Two uint32_t counters and a uint16_t address, 10 bytes.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_MEMTEST, "MEMTEST_ATTRID_RAM_TEST",
                MEMTEST_ATTRID_RAM_TEST, "RAM_TEST", @"
struct {
	uint32_t ramTestCount; /**< Incremented every time the ram test completes */
	uint32_t busTestCount; /**< Incremented every time the ram bus test completes */
	uint16_t ram_test_end; /**< Updated at the end of every RAM test block, contains the address where the RAM test will start on next tick */
} ram_test;");
            // The last registration in the constructor. Its text uses farflash_pointer_t without
            // defining it, so the code_test record's size cannot be read from this string.
            ServicePortAttribute.RegisterAttribute(this, eModuleId.MODULE_ID_MEMTEST, "MEMTEST_ATTRID_CODE_TEST",
                MEMTEST_ATTRID_CODE_TEST, "CODE_TEST", @"typedef enum {
CODECHK_DONE   = SAFE_ENUM_1, /**< Code check is completed */
CODECHK_PART1  = SAFE_ENUM_2, /**< Code check is testing part 1, see \ref memtest_code_test */
CODECHK_PART2  = SAFE_ENUM_3  /**< Code check is testing part 2, see \ref memtest_code_test */    
} codecheck_t;
struct {
	uint32_t count;          /**< Incremented every time the code check completes */
    codecheck_t part;        /**< Contains the current state of the code check (DONE, PART1 or PART2) */
    farflash_pointer_t current;/**< Pointer to current CODE location */
    uint32_t codeBytesToCheck;      /**< Remaining bytes to check */
    uint32_t codeChkCrc;            /**< Result of CRC calculation so far */
} code_test;
");
            #endregion
        }
    }
}
