/*
 * Three static decoders turn raw Yokogawa status byte lists into readable text by reading fixed
 * byte positions. Codes outside the listed cases add nothing to the text.
 */
using System.Collections.Generic;
using common.Utilities;

namespace common.Communication.DataFormat
{
    public class YokogawaDeviceStatus
    {
        public static string DecodeBytes(List<byte> bytes)
        {
            var str = "";

            // With fewer than 4 bytes the result is an empty string.
            if (bytes.Count < 4)
            {
                return str;
            }

            // Byte 3 holds the connection code. Any other value leaves this part empty, and the
            // text then starts with ", " from the battery part.
            switch (bytes[3])
            {
                case 0: str += "Device is connected"; break;
                case 1: str += "Device is Not Connected(0x01)"; break;
                case 2: str += "Device is Not Connected(0x02)"; break;
            }

            // The battery life is read as a 16-bit value starting at index 4, and it is appended
            // whatever the connection code was.
            str += $", Expected battery Life: {bytes.AsUint16(4, true)} days";
            return str;
        }
    }

    public class YokogawaBbrStatus
    {
        public static string DecodeBytes(List<byte> bytes)
        {
            if (bytes.Count < 4)
            {
                return "NULL";
            }

            // Any non-zero value in byte 3 counts as not connected.
            return bytes[3] != 0 ? "BBR is Not Connected" : "BBR is Connected";
        }
    }

    public class YokogawaGwStatus
    {
        public static string DecodeBytes(List<byte> bytes)
        {
            // The offsets are fixed: the GW1 and GW2 error words are at 2 and 4, the status words
            // at 6 and 8, and the watchdog byte is at 11. This decoder does no length check.
            var sysErrorGw1 = bytes.AsUint16(2, true);
            var sysErrorGw2 = bytes.AsUint16(4, true);
            var sysStatusGw1 = bytes.AsUint16(6, true);
            var sysStatusGw2 = bytes.AsUint16(8, true);
            var wdNotAllDevicesJoined = bytes[11];

            // Text is appended in the order GW1 error, GW1 status, GW2 error, GW2 status,
            // watchdog. All zeros gives "GW1-OK,GW1-Ready,GW2-OK,GW2-Ready,WD-OK".
            var str = "";
            //GW1 Error
            str = SysErrorSwitch(sysErrorGw1, str, 1);
            //GW status
            str = SysStatusSwitch(sysStatusGw1, str, 1);
            //GW2 Error
            str = SysErrorSwitch(sysErrorGw2, str, 2);
            //GW2 status
            str = SysStatusSwitch(sysStatusGw2, str, 2);
            //WD 
            if (wdNotAllDevicesJoined == 1)
            {
                str += "WD - Not All devices Joined";
            }
            else if (wdNotAllDevicesJoined == 0)
            {
                str += "WD-OK";
            }
            
            return str;
        }

        /// <summary>
        /// Takes the accumulated text and returns it with the matching phrase appended. Unknown
        /// codes return it unchanged.
        /// </summary>
        private static string SysErrorSwitch(ushort sysErrorGw, string str, int number)
        {
            switch (sysErrorGw)
            {
                case 0: str += $"GW{number}-OK,"; break;
                case 1: str += $"GW{number}-Error,"; break;
            }
            return str;
        }

        private static string SysStatusSwitch(ushort sysStatusGw, string str, int number)
        {
            switch (sysStatusGw)
            {
                case 0: str += $"GW{number}-Ready,"; break;
                case 1: str += $"GW{number}-Active,"; break;
                case 2: str += $"GW{number}-Standby,"; break;
            }
            return str;
        }
    }
}
