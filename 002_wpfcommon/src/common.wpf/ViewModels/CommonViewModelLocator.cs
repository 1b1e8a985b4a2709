using System.Windows;
using common.ServicePort;
using common.Utilities;
using common.wpf.Services;
using common.wpf.WpfUtils;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;

namespace common.wpf.ViewModels
{
    /// <summary>
    /// The one place where a program registers the library's classes in IoC: a program's ViewModelLocator derives from
    /// it and calls <see cref="RegisterCommonClasses"/> before it registers its own view models.
    /// </summary>
    public class CommonViewModelLocator
    {
        /// <param name="superuserControlVisibility">whether the views show the controls meant for superusers</param>
        protected void RegisterCommonClasses(Visibility superuserControlVisibility)
        {
            // common's services
            IoC.Register<IServicePort, RealServicePort>();
            IoC.Register<IResourceLocker>(() => new SimpleResourceLocker());
            IoC.Register(() => StandardDirectoryService.Instance);
            IoC.Register<IGs01BootloaderHelper, Gs01BootloaderHelper>();
            IoC.Register<IDispatcher>(() => new UIDispatcher(Application.Current.Dispatcher));
            IoC.Register<IMessenger>(() => Messenger.Default);

            // common.wpf's services and view models
            IoC.Register<IGs01Creator, Gs01Creator>();
            IoC.Register<ISerialPortService>(() => SerialPortService.Instance);
            IoC.Register<IDialogService, DialogService>();
            IoC.Register<ISelectFolderService, SelectFolderService>();
            IoC.Register<IFirmwareImageService, FirmwareImageService>();
            IoC.Register(() => new CommunicationViewModel { SuperuserControlVisibility = superuserControlVisibility });
        }
    }
}
