/*
 * A single check that takes a uint virtual number and returns a bool.
 */
namespace common.Communication.Profisafe.Interfaces
{
    public interface IPsBasic
    {
        bool check_ack(uint virtualNumber);
   }

}
