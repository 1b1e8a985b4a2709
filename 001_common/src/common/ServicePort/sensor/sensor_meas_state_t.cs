namespace common.ServicePort.sensor
{
    public enum sensor_meas_state_t{
        /// <summary>
        /// 65025 equals SafeEnum.SAFE_ENUM_1, and 64770 equals SAFE_ENUM_2.
        /// </summary>
        SENSOR_MEAS_STATE_ULTRASONIC = 65025, //safe of 0xFE01
        SENSOR_MEAS_STATE_OPTICAL = 64770 //safe of 0xFD02
    }
}
