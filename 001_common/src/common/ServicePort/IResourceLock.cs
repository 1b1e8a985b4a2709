using System;

namespace common.ServicePort
{
    /// <summary>
    /// An exclusive hold on a resource, given by <see cref="IResourceLocker.Lock"/>; disposing it releases the resource.
    /// </summary>
    public interface IResourceLock : IDisposable
    {
    }
}
