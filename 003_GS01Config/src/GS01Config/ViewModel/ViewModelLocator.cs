/*
 * Registers the common classes and the main view model with IoC and exposes it for binding.
 */
using common;
using common.wpf.ViewModels;
using common.wpf.WpfUtils;

namespace GS01Config.ViewModel
{
    public class ViewModelLocator : CommonViewModelLocator
    {
        public ViewModelLocator()
        {
            RegisterCommonClasses(System.Windows.Visibility.Collapsed);
            IoC.Register<Gs01ConfigMainViewModel>();
        }

        public Gs01ConfigMainViewModel Main => IoC.Get<Gs01ConfigMainViewModel>();

        /// <summary>
        /// Disposes the main view model, then cleans up the serial port service.
        /// </summary>
        public static void Cleanup()
        {
            IoC.Get<Gs01ConfigMainViewModel>().Dispose();
            SerialPortService.CleanUp();
        }

    }
}
