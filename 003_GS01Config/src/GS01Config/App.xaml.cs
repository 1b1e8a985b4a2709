/*
 * Configures the application by giving the GsApplication base this program's ViewModelLocator and
 * the fixed title "GS01Config".
 */
using common.wpf;
using common.wpf.ViewModels;
using GS01Config.ViewModel;

namespace GS01Config
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : GsApplication
    {
        protected override CommonViewModelLocator ViewModelLocator { get; } = new ViewModelLocator();

        public override string Title => "GS01Config";
    }
}
