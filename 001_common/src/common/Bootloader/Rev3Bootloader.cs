/*
 * Tracks a Rev3 bootloader mainly from structured service port messages. Bootloader-module
 * attributes select Reset, Ready or ApplicationStarted, and messages from any other module mean
 * the application is running. Raw text is checked for the Rev2 signature, which makes the instance
 * dispose itself, and for status characters that are logged while Ready.
 */
using System;
using System.Linq;
using System.Text;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;

namespace common.Bootloader
{
    public class Rev3Bootloader : BootloaderBase
    {
        private static int _createCount;
        private Logger _logger;

        /// <summary>
        /// Created on first use, so it exists whenever base code or the constructors log; the
        /// constructor logs before incrementing _createCount, so the first instance is R3BootLd0.
        /// </summary>
        protected sealed override Logger Log
        {
            get
            {
                return _logger ?? (_logger = new Logger(string.Format("R3BootLd{0}", _createCount)));
            }
        }

        public static string Signature { get { return "GS01 Bootloader v0.3"; } }


        public override eBootloaderRev BootloaderRev { get { return eBootloaderRev.Rev3; } }

        #region Constants

        protected override string FWD_RX_OK { get { return "o"; } }
        #endregion

        #region Construction

        public Rev3Bootloader(IServicePort servicePort = null): base(servicePort)
        {
            Log.LogDebug(string.Format("Rev3Bootloader created with {0} for {1}",
                servicePort?.GetType().Name,
                servicePort?.ComPort));
            _createCount++;
        }

        /// <summary>
        /// Starts in Reset when the message that prompted creation carries the bootloader reset
        /// attribute.
        /// </summary>
        public Rev3Bootloader(IServicePort servicePort, ServicePortMessage msg)
            : this(servicePort)
        {
            if (msg.Attribute == ServicePortAttribute.Get("BOOTLOADER_ATTRIBUTE_RESET"))
            {
                BootLoaderState = eBootLoaderState.Reset;
            }
        }

        #endregion

        public override void CheckIncomingData(string bytesAsText)
        {
            UnprocessedText += bytesAsText;
            // Disposing makes BootloaderBase turn a later download timeout into
            // WrongBootloaderException.
            if (UnprocessedText.Contains(Rev2Bootloader.Signature))
            {
                _logger.LogWarning(String.Format("Got {0} - GS01 is _not_ running Rev3 bootloader!", bytesAsText));
                Dispose();
            }

            // Only the first character of this chunk is inspected, and only for logging.
            if (BootLoaderState == eBootLoaderState.Ready)
            {
                switch (bytesAsText.First())
                {
                    case 'o':
                        break;
                    case 'E':
                        Log.LogWarning("Packet NOT received OK");
                        break;
                    case 'v':
                        Log.LogInfo("verify EEPROM");
                        break;
                    case 'f':
                        Log.LogInfo("flash from EEPROM");
                        break;
                }
            }
        }

        public override void CheckIncomingData(ServicePortMessage msg)
        {
            UnprocessedText = "";
            // A null message, or one from another module, is taken to mean the application has
            // started.
            if ((msg != null) && (msg.ObjectId == eModuleId.MODULE_ID_BOOTLOADER))
            {
                if (msg.AttributeId == ServicePortAttribute.Get("BOOTLOADER_ATTRIBUTE_RESET").AttributeId)
                {
                    // Reset messages carry the version as an ASCII payload.
                    Version = Encoding.ASCII.GetString(msg.Data.ToArray());
                    BootLoaderState = eBootLoaderState.Reset;
                }
                else if (msg.AttributeId == ServicePortAttribute.Get("BOOTLOADER_ATTRIBUTE_READY").AttributeId)
                {
                    BootLoaderState = eBootLoaderState.Ready;
                }
                else if (msg.AttributeId == ServicePortAttribute.Get("BOOTLOADER_ATTRIBUTE_APP_START").AttributeId)
                {
                    BootLoaderState = eBootLoaderState.ApplicationStarted;
                }
                else if (msg.AttributeId != ServicePortAttribute.Get("SERVICEPORT_ATTRID_LOG").AttributeId)
                {
                    // Log messages leave the state alone; any other bootloader attribute is
                    // treated as a reset.
                    BootLoaderState = eBootLoaderState.Reset;
                }
            }
            else
            {
                BootLoaderState = eBootLoaderState.ApplicationStarted;
            }
        }

        public static IBootloader Create()
        {
            return new Rev3Bootloader();
        }

        /// <summary>
        /// A null message yields false.
        /// </summary>
        public static bool IsBootMessage(ServicePortMessage msg)
        {
            return msg?.Attribute == ServicePortAttribute.BootLoaderReset;
        }
    }
}
