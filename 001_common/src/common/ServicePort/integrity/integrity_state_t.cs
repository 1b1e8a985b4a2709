namespace common.ServicePort.integrity
{
    public enum integrity_state_t : ushort{
        /// <summary>
        /// These equal SafeEnum.SAFE_ENUM_1 and SAFE_ENUM_2, so values cast between the two enums
        /// match.
        /// </summary>
        INTEGRITY_STATE_NORMAL = 65025, //safe of 0xFE01
        INTEGRITY_STATE_ERROR  = 64770, //safe of 0xFD02
    }
}
