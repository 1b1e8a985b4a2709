/*
 * Exception raised for service port failures, for example when received data cannot be parsed.
 */
using System;

namespace common.ServicePort
{
    public class ServicePortException: Exception
    {
        public ServicePortException(string message) : base(message)
        {
        }

        public ServicePortException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

}
