/*
 * Turns an eOpticalStatus flag value into readable text: ALL_CLEAR for zero, and otherwise the
 * names of the set flags joined by '|'.
 */
using System;
using System.Linq;

namespace common.ServicePort.sensor
{
    public static class OpticalStatusFormatter
    {
        public static string AsText(this eOpticalStatus opticalStatus)
        {
            if ((uint) opticalStatus == 0u) return "ALL_CLEAR";
            // A member matches only if all of its bits are set. Zero-valued members and
            // OPTICAL_DIAG_INVALID are skipped, and Substring(13) strips a 13-character prefix, so
            // OPTICAL_DIAG_BEAM_BLOCK prints as BEAM_BLOCK.
            var names = Enum.GetValues(typeof(eOpticalStatus))
                .Cast<eOpticalStatus>()
                .Where(s => (opticalStatus & s) == s)
                .Where(s => (uint) s != 0u)
                .Where(s => s != eOpticalStatus.OPTICAL_DIAG_INVALID)
                .Select(s => s.ToString().Substring(13));
            return string.Join("|", names);
        }
    }
}
