/*
 * The same Start, Run and Stop lifecycle in two forms; the async form returns tasks, but its Stop
 * stays synchronous.
 */
namespace common.Communication.Profisafe.Interfaces
{
    using System.Threading.Tasks;

    public interface IPsStatesAsync
    {
        Task Start();

        Task Run();

        bool Stop();
    }

    public interface IPsStates
    {
        void Start();

        void Run();

        bool Stop();
    }
}
