namespace common
{
    using System;

    /// <summary>
    /// uint flags; several bits can be set at once, e.g. F | WARMUP = 0x8000_0040, so test bits
    /// with a mask or HasFlag rather than equality. Bits 0x0004_0000, 0x0001_0000, 0x0000_8000,
    /// 0x0000_1000 down to 0x0000_0200 and 0x0000_0020 down to 0x0000_0001 have no member.
    /// </summary>
    [Flags]
    public enum eWciDiagPlain : uint
    {
        /// <summary>
        /// NULL = 0 means no bit set; HasFlag(NULL) is always true, so test for it by equality.
        /// </summary>
        NULL = 0,
        /// <summary>
        /// Faults - Alarm
        /// Highest priority
        /// </summary>
        F = 0x8000_0000,

        /// <summary>
        /// Maintenance due - Alarm.
        /// Second highest priority
        /// </summary>
        C = 0x4000_0000,
        O = 0x2000_0000,
        M = 0x1000_0000,

        /// <summary>
        /// Fault in the electronics modules (signal and control electronics)
        /// Maintenance Required
        /// </summary>
        FAULTS_ELECTRONICS = 0x0800_0000,

        /// <summary>
        /// Fault in Sensing part (i.e. optical faults)
        /// Maintenance Required
        /// </summary>
        FAULTS_SENSOR = 0x0400_0000,

        /// <summary>
        /// No instrument calibration present
        /// Maintenance Due
        /// </summary>
        INST_CALIB_PROB = 0x0200_0000,

        /// <summary>
        /// Indicates that at least one sensor's output does not represent a measured process value
        /// Maintenance Due
        /// </summary>
        OUT_OF_SERVICE = 0x0100_0000,

        /// <summary>
        /// Sensor(s) registered a condition that drives process value outside nominal sensor characteristics
        /// Maintenance Due
        /// </summary>
        OUTSIDE_LIMITS = 0x0080_0000,

        /// <summary>
        /// Sensor(s) registered a condition that drives process value outside nominal sensor characteristics
        /// Maintenance Due
        /// </summary>
        ENVIRONMENTAL = 0x0040_0000,

        /// <summary>
        /// Historical trend indicates problems
        /// Maintenance Due
        /// </summary>
        FAULT_PREDICTION = 0x0020_0000,

        /// <summary>
        /// Critical power status
        /// </summary>
        POWER_CRITICAL = 0x0010_0000,

        /// <summary>
        /// Power low
        /// </summary>
        POWER_LOW = 0x0008_0000,

        /// <summary>
        /// In stimulation mode, process values are not generated from the actual detector
        /// </summary>
        SIMULATION_IS_ACTIVE = 0x0002_0000,

        /// <summary>
        /// Device specific faults or causes that do now good to the device (no further specified)
        /// </summary>
        OTHER_FAULTS = 0x0000_4000,

        /// <summary>
        /// Received sensor signal indicates that the sensor is missing
        /// </summary>
        NO_SENSOR = 0x0000_2000,

        /// <summary>
        /// If this fault is raised - there is a code error in the device - use FAULTS_ELECTRONICS instead of 
        /// </summary>
        OPTICAL_BEAM_FAULT = 0x0000_0100,

        /// <summary>
        /// Dirty optics
        /// </summary>
        DIRTY_OPTICS = 0x0000_0080,

        /// <summary>
        /// Device is in warm up mode - do not trust the measurings 
        /// </summary>
        WARMUP = 0x0000_0040,
    }
}
