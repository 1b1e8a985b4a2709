/*
 * Contract for a serial service port that is also a named lockable resource. It connects on a COM
 * port and writes messages, text or raw byte ranges. It can also read pending serial text. Events
 * report resets, received and written messages, connection changes, received text and errors.
 * SerialMode is settable, and the BootLoader setter is marked obsolete.
 */
using System;
using common.Bootloader;
using common.ServicePort.Messages;
using common.Utilities;

namespace common.ServicePort
{
    public interface IServicePort : IDisposable, ILockableResource
    {
        event EventHandler<EventArgs> ResetDetected;
        event EventHandler<GS01EventArgs> MessageReceived;
        event EventHandler<GS01EventArgs> MessageWritten;
        event EventHandler<EventArgs> ConnectionStatusChanged;
        event EventHandler<SerialTextReceivedEventArgs> TextReceived;
        event EventHandler<GS01ErrorEventArgs> ErrorOccured;

        eSerialMode SerialMode { get; set; }
        string ComPort { get; set; }
        bool IsConnected { get; }
        Logger Logger { get; }

        [Obsolete("Going away..")]
        IBootloader BootLoader { set; }

        void Connect();
        void Disconnect();

        void Write(ServicePortMessage msg);
        void Write(string text);
        void Write(byte[] bytes, int offset, int count);

        string ReadExistingSerialData();
    }
        
}
