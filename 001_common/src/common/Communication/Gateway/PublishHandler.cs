/*
 * Empty class; constructing it does nothing and it holds no state.
 */
namespace common.Communication.Gateway
{
    public class PublishHandler
    {
        public PublishHandler()
        {
        }
    }

       
}
