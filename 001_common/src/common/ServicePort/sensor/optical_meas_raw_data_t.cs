/*
 * Parses the raw part of an optical measurement output: three floats, dark and IR meas_sequence_t
 * blocks, capacitance test data, thirteen 16-bit event times and a 16-bit error word. Starting at
 * a caller-supplied index, which it advances, it consumes 12 + 20 + 20 + 8 + 26 + 2 = 88 bytes.
 * The nested eOpticalMeasError flags decode the error word.
 */
using System;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.sensor
{
    /// <summary>
    ///     OPTICAL_ATTRID_OUT measurement raw data
    /// </summary>
    public struct optical_meas_raw_data_t
    {
        public const int OPTICAL_MEAS_N_EVENTS = 13;
        public float reference_au;
        public float modulation_au;
        public float dark_level_preamp_au;
        public meas_sequence_t dark_meas;
        public meas_sequence_t ir_meas;
        public camel_test_capacitance_data_t camel_cap;
        public uint16_t[] event_times_ms;
        public eOpticalMeasError mstatus;

        public optical_meas_raw_data_t(byte[] data, ref int parseIx)
        {
            reference_au = data.AsFloat(ref parseIx, false);
            modulation_au = data.AsFloat(ref parseIx, false);
            dark_level_preamp_au = data.AsFloat(ref parseIx, false);
            dark_meas = new meas_sequence_t(data, ref parseIx);
            ir_meas = new meas_sequence_t(data, ref parseIx);
            // Allocating the array here does not change the wire order: the capacitance data is
            // read before the event times.
            event_times_ms = new uint16_t[OPTICAL_MEAS_N_EVENTS];
            camel_cap = new camel_test_capacitance_data_t(data, ref parseIx);
            for (var i = 0; i < OPTICAL_MEAS_N_EVENTS; i++)
            {
                event_times_ms[i] = data.AsUint16(ref parseIx, false);
            }
            // The status arrives as 16 bits and is cast to the flags enum. The highest member,
            // GRP_GRAVE at 32768, is bit 15, so every member fits.
            mstatus = (eOpticalMeasError) data.AsUint16(ref parseIx, false);
        }

        public override string ToString()
        {
            return
                $"ReferenceAu: {reference_au}, ModulationAu: {modulation_au}, DarkLevelPreampAu: {dark_level_preamp_au}, DarkMeas: {dark_meas}, IRMeas: {ir_meas}, CamelCap: {camel_cap}, EventTimesMs: {event_times_ms}, Mstatus: {mstatus}";
        }

        /// <summary>
        ///     Optical_Meas_Error_t
        /// </summary>
        [Flags]
        public enum eOpticalMeasError : uint
        {
            /// <summary>
            /// Because of [Flags], ToString lists the set members, e.g. 10 prints as
            /// "MEAS_ERROR_IRSRCPH1, MEAS_ERROR_IRSRCHEAT", while zero prints as MEAS_ERROR_NONE.
            /// </summary>
            MEAS_ERROR_NONE         = 0u,
            MEAS_ERROR_UNUSED       = 1u,
            MEAS_ERROR_IRSRCPH1     = 2u,
            MEAS_ERROR_IRSRCPH2     = 4u,
            MEAS_ERROR_IRSRCHEAT    = 8u,
            MEAS_ERROR_CAMEL        = 16u,
            MEAS_ERROR_DET          = 32u,
            MEAS_ERROR_TIMING       = 64u,
            MEAS_ERROR_CALIB        = 128u,
            MEAS_ERROR_SLOPE_DARK   = 256u,
            MEAS_ERROR_SLOPE_IR     = 512u,
            MEAS_ERROR_VAR_DARK     = 1024u,
            MEAS_ERROR_VAR_IR       = 2048u,
            MEAS_ERROR_MOD_DARK     = 4096u,
            MEAS_ERROR_GRP_NOISY    = 16384u,
            MEAS_ERROR_GRP_GRAVE    = 32768u
        }
    }
}
