/*
 * Disposable log sink that writes messages at a level, with a settable LogLevel.
 */
using System;

namespace common.Utilities
{
    public interface ILoggerService : IDisposable
    {
        void WriteLine(eLogLevel logLevel, string message);
        eLogLevel LogLevel { get; set; }
    }
}
