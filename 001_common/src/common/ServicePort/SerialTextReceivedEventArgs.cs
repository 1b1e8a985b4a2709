/*
 * Event arguments that carry one string, set only at construction, to event handlers.
 */
using System;

namespace common.ServicePort
{
    public class SerialTextReceivedEventArgs : EventArgs
    {
        public SerialTextReceivedEventArgs(string newData)
        {
            NewData = newData;
        }

        public string NewData { get; private set; }
    }
}
