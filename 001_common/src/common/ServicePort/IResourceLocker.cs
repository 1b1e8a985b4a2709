/*
 * Hands out an IResourceLock for a given ILockableResource.
 */
namespace common.ServicePort
{
    public interface IResourceLocker
    {
        IResourceLock Lock(ILockableResource resource);
    }
}
