using System.Threading.Tasks;

namespace common.Utilities
{
    /// <summary>
    /// A completion source for a task without a result (net48 has only the generic one).
    /// </summary>
    public class TaskCompletionSource : TaskCompletionSource<object>
    {
    }
}
