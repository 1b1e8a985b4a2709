/*
 * Raised when the device runs a different bootloader revision; Version is optional.
 */
using System;

namespace common.Bootloader
{
    public class WrongBootloaderException : Exception
    {
        public WrongBootloaderException(string version = null)
        {
            Version = version;
        }

        public string Version { get; private set; }
    }
}
