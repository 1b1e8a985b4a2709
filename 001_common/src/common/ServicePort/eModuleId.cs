using System;

namespace common.ServicePort
{
    /// <summary>
    /// Members without a value count on from the last explicit one, so inserting or reordering a
    /// member renumbers every later member in its block. MODULE_ID_MAIN is 1.
    /// </summary>
    public enum eModuleId : uint
    {
        MODULE_ID_UNKNOWN = 0,

        /***********************************************************************
        ** Core components
        ***********************************************************************/
        MODULE_ID_MAIN, //!< main.c
        /// <summary>
        /// The core block runs from 32 (COMMON) to 42 (MFG).
        /// </summary>
        MODULE_ID_COMMON = 32, //!< system wide common stuff
        MODULE_ID_PFM, //!< power failure monitor
        MODULE_ID_SAFE_DATA, //!< safe data
        MODULE_ID_SERVICE_API, //!< service api
        MODULE_ID_SERVICE_APP, //!< service app
        MODULE_ID_RINGBUF, //!< ring buffers
        MODULE_ID_ADC, //!< ADC driver
        MODULE_ID_EVENTLOG, //!< event log
        MODULE_ID_DIAGNOSTICS, //!< diagnostic logs
        MODULE_ID_CONFIG, //!<config params
        MODULE_ID_MFG, //!<manufacturing
        /// <summary>
        /// The explicit 255 is not part of the core sequence; the next block restarts at 65.
        /// </summary>
        MODULE_ID_SERVICE_UART = 255,

        /***********************************************************************
        ** FreeRTOS based Applications
        ***********************************************************************/
        MODULE_ID_COMMUNICATION = 65, //!< communication
        /// <summary>
        /// The communication block runs from 65 to 72 (ISA100_PROVISIONING).
        /// </summary>
        MODULE_ID_ISA100, //!< ISA-100 part of communication
        MODULE_ID_P_C_FAPPLICATION, //!< Period Class F Application
        MODULE_ID_COMMUNICATION_CONFIG, //!< communication config handling
        MODULE_ID_ISA100_APDU, //!< ISA-100 APDU - client/server stuff
        MODULE_ID_F_APPLICATION, //!< F application (profisafe)
        MODULE_ID_RADIO_MODEM_API, //!< Radio Modem API
        MODULE_ID_ISA100_PROVISIONING, //!< ISA-100 Provisioning

        /***********************************************************************
        ** HAL & HWTST & PROD
        ***********************************************************************/
        MODULE_ID_PANIC = 80, //!< panic handling
        /// <summary>
        /// The HAL block runs from 80 (PANIC) to 89 (SIOS_IO).
        /// </summary>
        MODULE_ID_HAL, //!< hardware abstraction layer
        MODULE_ID_ADCH, //!< ADC hardware driver
        MODULE_ID_SRC_DRV, //!< source driver
        MODULE_ID_SYS_CLK, //!< system timer functin clock
        MODULE_ID_TSENS, //!< temperature sensor
        MODULE_ID_SER1, //!< serial port driver
        MODULE_ID_RADIO_IO, //!< radio modem IO port
        MODULE_ID_TDC, //!< time to digital converter
        MODULE_ID_SIOS_IO, //!< SIOS bit bang I/O port
        /* 90-96 not used yet */
        MODULE_ID_INTEGRITY = 97,
        /// <summary>
        /// MEMTEST is 98, HW_BIT 99 and BATTMON 100.
        /// </summary>
        MODULE_ID_MEMTEST,
        MODULE_ID_HW_BIT,
        MODULE_ID_BATTMON,
        MODULE_ID_INTGRTY_FAULTINSERT = 111,

        /***********************************************************************
        ** Sensor
        ***********************************************************************/
        MODULE_ID_CALDATA = 129, //!< caldata
        /// <summary>
        /// The sensor block counts from 129, so OPTICAL_RAW lands on 139.
        /// </summary>
        MODULE_ID_CALIBRATION, //!< CalculatGasAndAverage
        MODULE_ID_CAMEL, //!< camel
        MODULE_ID_HEATCTRL, //!< heater control
        MODULE_ID_HEATER, //!< heater
        MODULE_ID_IRSRC, //!< IRSrc
        MODULE_ID_IRSRC_DRIVER, //!< IRSrc driver
        MODULE_ID_MEAS_SEQ, //!< MeasSeq
        MODULE_ID_OPTICAL, //!< Optical
        MODULE_ID_OPTICAL_CALC, //!< OpticalCalc
        MODULE_ID_OPTICAL_RAW, //!< OpticalRaw
        [Obsolete("Renamed to OPTICAL_RAW in 3.5.1")]
        MODULE_ID_OPTICAL_MEAS = 139, //!< OpticalRaw
        MODULE_ID_PHOTODET, //!< photodet
        MODULE_ID_SENSOR, //!< sensor
        MODULE_ID_SYSTEMP, //!< sysTemp
        MODULE_ID_ULTRASONIC, //!< ultrasonic
        MODULE_ID_ULTRASONIC_DRIVER, //!< ultrasonic_driver
        MODULE_ID_ULTRASONIC_MEAS, //!< ultrasonic_meas
        MODULE_ID_CAL_TOOLS, //!< Calibration tools
        /// <summary>
        /// This is 147, distinct from MODULE_ID_SENSOR_HWTEST, which is 151.
        /// </summary>
        MODULE_ID_SENSOR_HWTESTS, //!< Sensor Hardware Tests

        /* new Rev 3.1 */
        MODULE_ID_GAS_SCALE, //!< gas_scale
        /// <summary>
        /// GAS_SCALE is 148, so this is 149; OPTICAL_DRV is 150, SENSOR_HWTEST 151 and GASCAL 152.
        /// </summary>
        MODULE_ID_CAMEL_TEST, //!< camel_test
        MODULE_ID_OPTICAL_DRV, //!< optical driver module for servicePort

        /* new Rev 3.5.0 */
        MODULE_ID_SENSOR_HWTEST, //!< Sensor Hardware Tests

        /* new Rev 3.5.1 */
        MODULE_ID_GASCAL, //!< Gas Calibration Algorithms

        /***********************************************************************
        ** Prod M4
        ***********************************************************************/
        MODULE_ID_PRODUCTION = 161, //!< Production
        /// <summary>
        /// HWTEST is 162 and PROD_SENSOR 163.
        /// </summary>
        MODULE_ID_HWTEST, //!< Hardware Tests
        MODULE_ID_PROD_SENSOR, //!< Production Sensor

        MODULE_ID_BOOTLOADER = 224 //!< bootloader
    }

}
