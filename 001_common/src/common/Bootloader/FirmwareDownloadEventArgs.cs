/*
 * Carries download progress as a fraction from 0 to 1 plus an optional message. ProgressMessage
 * formats it as text, and ProgressPct truncates, so 0.999 shows as 99.
 */
using System;

namespace common.Bootloader
{
    public class FirmwareDownloadEventArgs : EventArgs
    {
        public FirmwareDownloadEventArgs(double progress, string message)
        {
            Message = message;
            Progress = progress;
        }

        public double Progress { get; private set; }

        public string Message { get; private set; }

        public string ProgressMessage
        {
            get { return string.Format("Download progress {0}%", ProgressPct); }
        }

        public int ProgressPct
        {
            get { return (int)(Progress * 100); }
        }
    }
}
