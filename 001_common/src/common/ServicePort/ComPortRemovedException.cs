/*
 * Marks an I/O failure raised when the serial port disappears from the system's list of ports.
 */
using System.IO;

namespace common.ServicePort
{
    public class ComPortRemovedException : IOException
    {
        public ComPortRemovedException(string message) : base(message)
        {
        }
    }
}
