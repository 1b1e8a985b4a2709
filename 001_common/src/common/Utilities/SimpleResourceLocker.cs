/*
 * Hands out exclusive locks on resources keyed by their names. Because the table and the monitor
 * object are static, there is one lock per name across the process. Lock registers a new lock or
 * throws if one exists, and disposing the lock removes the name so it can be locked again.
 */
using System;
using System.Collections.Generic;
using common.ServicePort;

namespace common.Utilities
{
    public class SimpleResourceLocker : IResourceLocker
    {
        private static readonly object ThreadLock = new object();
        private static readonly Dictionary<string, IResourceLock> CurrentLocks = new Dictionary<string, IResourceLock>();

        public IResourceLock Lock(ILockableResource resource)
        {
            var name = resource.NameOfResource;
            lock (ThreadLock)
            {
                IResourceLock lockOwner;
                // A second Lock on the same name, from any thread or locker instance, throws with
                // the existing lock instead of waiting.
                if (CurrentLocks.TryGetValue(name, out lockOwner))
                {
                    throw new ResourceLockedException(lockOwner);
                }
                var newLock = new SimpleResourceLock(resource);
                CurrentLocks.Add(name, newLock);
                return newLock;
            }
        }

        private class SimpleResourceLock : ResourceLockBase
        {
            private bool _isLocked;

            public SimpleResourceLock(ILockableResource resource) : base(resource)
            {
                _isLocked = true;
            }

            protected override bool IsLocked => _isLocked;

            public override void Dispose()
            {
                lock (ThreadLock)
                {
                    // Runs under the same shared monitor as Lock. Disposing twice finds no entry
                    // and throws InvalidOperationException.
                    if (!CurrentLocks.Remove(Resource.NameOfResource)) throw new InvalidOperationException($"Remove({this}) returned false - should not happen!!");
                    _isLocked = false;
                }
            }
        }
    }
}
