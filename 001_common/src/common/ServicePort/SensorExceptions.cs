/*
 * Exceptions for sensor failures, both derived from ServicePortException: one for initialisation
 * errors, and one for a stopped sensor that may carry the sensor output.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using common.Utilities;
using common.ServicePort.sensor;

namespace common.ServicePort
{
    public class SensorInitException : ServicePortException
    {
        public SensorInitException(string message) : base(message)
        {
        }
    }
 
    public class SensorStoppedException : ServicePortException
    {
        /// <summary>
        /// The sensor output or maybe null
        /// </summary>
        public sensor_output_t SensorOutput { get; }
        public SensorStoppedException(string message, sensor_output_t sensorOutput) : base(message)
        {
            SensorOutput = sensorOutput;
        }

        /// <summary>
        /// This overload leaves SensorOutput null.
        /// </summary>
        public SensorStoppedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
