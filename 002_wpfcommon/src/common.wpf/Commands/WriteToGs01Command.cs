using System;
using System.Threading.Tasks;

namespace common.wpf.Commands
{
    /// <summary>
    /// A command that talks to a GS01: it can run only while the GS01's service port is connected.
    /// </summary>
    public class WriteToGs01Command : AsyncCommand
    {
        public WriteToGs01Command(GS01Base gs01, Func<object, Task> execute, Func<object, bool> canExecute = null)
            : base(execute, o => gs01.IsConnected && (canExecute?.Invoke(o) ?? true))
        {
        }
    }
}
