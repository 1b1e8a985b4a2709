using common.Communication.Gateway;
using common.ServicePort;
using common.Utilities;
using GalaSoft.MvvmLight.Messaging;

namespace common.Tests.Support
{
    /// <summary>
    /// Registers the library's services in IoC as the program does (common.wpf's CommonViewModelLocator), with no
    /// UI thread: the dispatcher runs every action at once.
    /// </summary>
    public static class Registrations
    {
        private static readonly object Sync = new object();
        private static bool _done;

        public static void EnsureRegistered()
        {
            // The lock lets tests running in parallel register only once.
            lock (Sync)
            {
                if (_done)
                {
                    return;
                }
                IoC.Register<IServicePort, RealServicePort>();
                IoC.Register<IResourceLocker>(() => new SimpleResourceLocker());
                IoC.Register(() => StandardDirectoryService.Instance);
                IoC.Register<IGs01BootloaderHelper, Gs01BootloaderHelper>();
                IoC.Register<IDispatcher>(() => new UIDispatcher(null));
                IoC.Register<IMessenger>(() => Messenger.Default);
                IoC.Register<ITcpClient>(() => new RealTcpClient()); // as a gateway user registers it
                // Set only after every Register has returned, so a failed registration leaves this
                // false and the next call tries again.
                _done = true;
            }
        }
    }
}
