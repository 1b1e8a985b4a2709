/*
 * An exception built from a device panic message, with the caller's text, if given, placed in
 * front of that message.
 */
using common.ServicePort.Messages;

namespace common
{
    public class Gs01PanicException : System.Exception
    {
        public Gs01PanicException(ServicePortPanicMessage panicMsg, string message) : base(message+panicMsg)
        {

        }

        public Gs01PanicException(ServicePortPanicMessage panicMsg) : base(panicMsg.ToString())
        {
        }
    }
}
