/*
 * Base for resource locks that records the creating call stack and all environment variables when
 * constructed, so that ToString can say who took, or failed to take, the lock on which machine.
 * ResourceLockedException uses that text as its message. Subclasses supply IsLocked and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using common.Utilities;

namespace common.ServicePort
{
    public abstract class ResourceLockBase : IResourceLock
    {
        protected readonly ILockableResource Resource;
        /// <summary>
        /// Captured in the constructor, so it shows the stack of the code that created the lock,
        /// not of whoever later calls ToString.
        /// </summary>
        private readonly System.Diagnostics.StackTrace _stackTrace;
        private readonly IReadOnlyDictionary<object, object> _environment;

        protected abstract bool IsLocked { get;  }

        public abstract void Dispose();

        protected ResourceLockBase(ILockableResource resource)
        {
            Resource = resource;
            _stackTrace = new System.Diagnostics.StackTrace();
            _environment = GetEnvironmentVariables();
        }

        /// <summary>
        /// Builds a read-only object-to-object dictionary from the non-generic table returned by
        /// Environment.GetEnvironmentVariables, so ToString can use LINQ and ContainsKey on it.
        /// </summary>
        private static ReadOnlyDictionary<object, object> GetEnvironmentVariables()
        {
            Dictionary<object, object> d = new Dictionary<object, object>();
            var environment = Environment.GetEnvironmentVariables();
            foreach (var key in environment.Keys)
            {
                d.Add(key, environment[key]);
            }

            return new ReadOnlyDictionary<object, object>(d);
        }

        public override string ToString()
        {
            // IsLocked is read when ToString runs, so the text reflects the subclass's state at
            // that moment.
            var lockMsg = IsLocked ? "locked" : "lock failure";
            
            var envVars = string.Join("\n\t",
                _environment.Select(entry => $"{entry.Key}:'{entry.Value}'"));

			var s =
                $"{nameof(Resource)}: {Resource.NameOfResource} {lockMsg} on {Environment.MachineName}";

            // TEST_SYSTEM and BUILD_URL are appended only when present in the snapshot taken at
            // construction.
            if (_environment.ContainsKey("TEST_SYSTEM"))
            {
                s += $" using TEST_SYSTEM={_environment["TEST_SYSTEM"]}";
            }

            // Used in Jenkins
            if (_environment.ContainsKey("BUILD_URL"))
            {
                s += $" while running {_environment["BUILD_URL"]}";
            }

            s +=
                $"\n Resource {lockMsg} from \n{_stackTrace}\nEnvironment:\n\t{envVars}";

            return s;
        }
    }

    public class ResourceLockedException : Exception
    {
        public ResourceLockedException(IResourceLock locker) : base(locker.ToString())
        {
        }

        public ResourceLockedException(IResourceLock locker, Exception innerException) : base(locker.ToString(), innerException)
        {
        }
    }
}
