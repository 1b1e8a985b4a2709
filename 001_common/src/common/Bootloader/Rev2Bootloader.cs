/*
 * Tracks a Rev2 bootloader from raw serial text. A lone "R", or one ending a line, marks a reset,
 * and accumulated text containing the Rev2 signature without a NUL character marks it Ready. Any
 * structured service port message means the application is running.
 */
using System.Linq;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;

namespace common.Bootloader
{
    public class Rev2Bootloader : BootloaderBase
    {
        private static int _createCount;
        public const string Signature = "GS01 Bootloader v0.2";

        public override eBootloaderRev BootloaderRev { get { return eBootloaderRev.Rev2; } }


        #region Constants

        protected override string FWD_RX_OK { get { return "R"; } }
        #endregion

        protected override Logger Log { get { return _logger; } }

        /// <summary>
        /// The initialiser runs before the constructor increments _createCount, so the first
        /// instance logs as R2BootLd0.
        /// </summary>
        private readonly Logger _logger = new Logger(string.Format("R2BootLd{0}", _createCount));

        public Rev2Bootloader(IServicePort servicePort = null): base(servicePort)
        {
            _logger.LogDebug(string.Format("Rev2Bootloader created with {0} for {1}",
                servicePort?.GetType().Name,
                servicePort?.ComPort));
            _createCount++;
        }


        public override void CheckIncomingData(string bytesAsText)
        {
            // Skipped while Flashing, because "R" is also this revision's page acknowledgement.
            if (BootLoaderState != eBootLoaderState.Flashing)
            {
                if (bytesAsText == "R" || bytesAsText.EndsWith("\rR"))
                {
                    BootLoaderState = eBootLoaderState.Reset;
                }
            }
            UnprocessedText += bytesAsText;
            if (UnprocessedTextIsBootloaderReady())
            {
                // The buffer is cleared on a match; Ready is set only from Reset or Unknown, so it
                // never overrides Flashing or ApplicationStarted.
                UnprocessedText = "";
                if ((BootLoaderState == eBootLoaderState.Reset) || (BootLoaderState == eBootLoaderState.Unknown))
                {
                    BootLoaderState = eBootLoaderState.Ready;
                }
            }
        }

        public override void CheckIncomingData(ServicePortMessage msg)
        {
            UnprocessedText = "";
            if (BootLoaderState != eBootLoaderState.ApplicationStarted)
                BootLoaderState = eBootLoaderState.ApplicationStarted;
        }


        private bool UnprocessedTextIsBootloaderReady()
        {
            // Text containing a NUL character is never treated as ready, even if the signature is
            // present.
            return (!UnprocessedText.Contains(((char)0).ToString()) && (UnprocessedText.Contains(Signature)));
        }
    }
}
