using System;

namespace common.ServicePort
{
    /// <summary>
    /// The device's calibration data can't be found or made right.
    /// </summary>
    public class CalibrationException : Exception
    {
        public CalibrationException(string message) : base(message)
        {
        }
    }
}
