/*
 * Resource identified by a name, for use with IResourceLocker.
 */
namespace common.ServicePort
{
    public interface ILockableResource
    {
        string NameOfResource { get; }
    }
}
