namespace common.ServicePort.Messages
{
    public enum   eEepromPages : byte
    {
        /// <summary>
        /// Rev2 calibration spans pages 15 to 16; Rev3 spans 32 to 40.
        /// </summary>
        Rev2Calibration = 15,
        Rev2CalibrationEnd = 16,
        Rev3Calibration = 32, //!< from now on EEPROM pages for calibration data are only HW dependent, not being used by different sensor types
        /// <summary>
        /// Page 40 is also EEPROM_PAGE_F_CONFIG. Names that share a value compare equal, and
        /// ToString may return either name.
        /// </summary>
        Rev3CalibrationEnd = 40, //!< from now on EEPROM pages for calibration data are only HW dependent, not being used by different sensor types

        /* EPs Table comfiguration */
        EndPointConfig = 41,

        /* misc config pages */
        EEPROM_PAGE_F_CONFIG = 40,
        /// <summary>
        /// 41 is the same value as EndPointConfig.
        /// </summary>
        EEPROM_PAGE_CO_ATTRIBS = 41,
        /// <summary>
        /// The MAC address takes pages 42 and 43; page 43 has no name of its own.
        /// </summary>
        EEPROM_PAGE_MAC_ADDR = 42, //!< Client MAC address kept in two separate pages for size
        EEPROM_PAGE_CON_ENDPOINT = 44, //!< cooked endpoints kept in separate pages for size
        EEPROM_PAGE_DIS_ENDPOINT = 45, //!< cooked endpoints kept in separate pages for size
        EEPROM_PAGE_COM_CONFIG = 46, //!< configurable cooked endpoints
        EEPROM_PAGE_PROVISION = 48, //!< provisioning UID list kept in 2 pages for size
        EEPROM_PAGE_PROVISION2 = 49, //!< provisioning UID list kept in 2 pages for size
        EEPROM_PAGE_METHANE_TAG = 50, //!< methane tagnameattribute
        EEPROM_PAGE_PROPANE_TAG = 51, //!< propane tagname attribute
        /// <summary>
        /// Same value as EEPROM_PAGE_PROPANE_TAG, so the Rev3 pages run from 32 to 51.
        /// </summary>
        Rev3Configuration = 51, //!< last of the configuration pages that follow the calibration
    }
}
