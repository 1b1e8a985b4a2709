/*
 * Decodes a log line sent over the service port: the first payload byte is the log level and the
 * rest is ASCII text.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using common.Utilities;

namespace common.ServicePort.Messages
{
    public class ServicePortLogMessage : ServicePortMessage
    {
        private ServicePortLogMessage(ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad)
            : base(attribute, operation, payLoad)
        {
        }
        /// <summary>
        /// Sets no attribute or operation, so both keep their defaults.
        /// </summary>
        public ServicePortLogMessage(IEnumerable<byte> data)
            : base(data)
        {
        }



        public string Message
        {
            get
            {
                if(!Data.Any())
                    return "";
                var arr = Data.ToArray();
                // Skips the level byte and trims trailing newlines, spaces and tabs. A payload
                // holding only the level byte gives an empty string.
                return new string(Encoding.ASCII.GetChars(arr, 1, Data.Count-1)).TrimEnd('\n',' ','\r','\t');                
            }
        }

        public eLogLevel LogLevel
        {
            get
            {
                if (!Data.Any())
                    throw new System.NotSupportedException("Cannot get loglevel, because there is no data");
                return (eLogLevel)Data[0];
            }
        }

        protected override string DataAsText
        {
            get
            {
                // Pads the level name to ten columns. For example, a level byte followed by "Hi\n"
                // prints the level name, padding spaces, then ":Hi". With no payload LogLevel
                // throws, and ToString then falls back to raw hex.
                return string.Format("{0,-10}:{1}", LogLevel, this.Message);
            }
        }


        [ServicePortRegistration]
        public static void Register(ServicePortMessageTypeDictionary knownMessages)
        {
            knownMessages.Add(ServicePortAttribute.Get("SERVICEPORT_ATTRID_LOG"), (attr, op, payLoad) => new ServicePortLogMessage(attr, op, payLoad));
        }
    }
}
