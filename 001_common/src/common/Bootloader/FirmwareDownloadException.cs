/*
 * Signals a failed firmware download step with a descriptive message.
 */
using System;

namespace common.Bootloader
{
    public class FirmwareDownloadException : Exception
    {
        public FirmwareDownloadException(string message) : base(message)
        {
        }
    }
}
