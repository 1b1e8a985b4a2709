/*
 * Timer contract: ask whether it has expired, and restart it with a bool result.
 */
namespace common.Communication.Profisafe.Interfaces
{
    public interface IPsTimer
    {
        bool HasTimedOut();

        bool Restart();
    }
}
