namespace common.ServicePort.sensor
{
    public enum sensor_operating_t : ushort{
        /// <summary>
        /// 65025 equals SafeEnum.SAFE_ENUM_1.
        /// </summary>
        SENSOR_OPERATING_OFF      = 65025, //safe of 0xFE01
        SENSOR_OPERATING_NORMAL   = 64515 //safe of 0xFB04 
    }
}
