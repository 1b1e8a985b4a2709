/*
 * Optical diagnostic flags. The top byte holds a grouping bit and the low 24 bits name the
 * specific cause.
 */
using System;

namespace common.ServicePort.sensor
{
    [Flags]
    [Obsolete("Replaced by eGasCalDiag in rev 3.5.1")]
    public enum eOpticalStatus : uint
    {
        //				gas		OpticalCalc			CalcGasAndAverage	OpticalHandler		remark

        OPTICAL_DIAG_ALL_CLEAR = 0x00000000, //	OK
        /// <summary>
        /// Bit 31 marks a result invalid. Nine of the eleven specific codes include it, so masking
        /// them with GROUPING_MASK yields OPTICAL_DIAG_INVALID.
        /// </summary>
        OPTICAL_DIAG_INVALID = 0x80000000, //	error
        /// <summary>
        /// Bit 30 marks uncertainty, and only OPTICAL_DIAG_OOR_TEMP includes it.
        /// </summary>
        OPTICAL_DIAG_UNCERTAIN = 0x40000000, //	medium_fault
        OPTICAL_DIAG_NO_MEASUREMENT = OPTICAL_DIAG_INVALID | 0x00000001, //	warning
        OPTICAL_DIAG_BEAM_BLOCK = OPTICAL_DIAG_INVALID | 0x00000002, //	warning
        OPTICAL_DIAG_OOR_TEMP = OPTICAL_DIAG_UNCERTAIN | 0x00000008, //	warning

        OPTICAL_DIAG_MEAS_ERROR = OPTICAL_DIAG_INVALID | 0x00000040, //	warning
        OPTICAL_DIAG_POWER_FAILURE = OPTICAL_DIAG_INVALID | 0x00000080, //	warning
        OPTICAL_DIAG_NEGATIVE_GAS = OPTICAL_DIAG_INVALID | 0x00000200, //	warning

        OPTICAL_DIAG_SRC_OOR = OPTICAL_DIAG_INVALID | 0x00001000, //	error

        /// <summary>
        /// This code has no grouping bit, so masking it with GROUPING_MASK gives ALL_CLEAR.
        /// </summary>
        OPTICAL_DIAG_DIRTY_OPTICS = 0x00004000, //	warning
        OPTICAL_DIAG_BEAM_UNSTABLE = OPTICAL_DIAG_INVALID | 0x00008000, //	error
        OPTICAL_DIAG_TEMP_ERROR = OPTICAL_DIAG_INVALID | 0x00010000, //	error
        OPTICAL_DIAG_INSUFFICIENT_TIME = OPTICAL_DIAG_INVALID | 0x00020000, //	error

        /// <summary>
        /// For example, BEAM_BLOCK 0x80000002 splits into the group 0x80000000 under this mask and
        /// the specific part 0x00000002 under SPECIFIC_MASK.
        /// </summary>
        OPTICAL_DIAG_GROUPING_MASK = 0xFF000000,
        OPTICAL_DIAG_SPECIFIC_MASK = 0x00FFFFFF,
    }
}
