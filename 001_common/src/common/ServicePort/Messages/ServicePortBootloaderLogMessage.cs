/*
 * Builds a log message for the bootloader module whose payload is a 0x02 byte followed by the
 * ASCII bytes of the given text.
 */
using System.Collections.Generic;

using common.Utilities;

namespace common.ServicePort.Messages
{
    class ServicePortBootloaderLogMessage : ServicePortLogMessage
    {
        public ServicePortBootloaderLogMessage( string text ) : base( null )
        {
            ObjectId = eModuleId.MODULE_ID_BOOTLOADER;
            Data.Add( 0x02 );
            Data.AddRange( System.Text.Encoding.ASCII.GetBytes( text ) );
        }
    }
}
