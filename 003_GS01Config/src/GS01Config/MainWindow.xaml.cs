/*
 * Hosts the main window: it loads its XAML, calls ViewModelLocator.Cleanup when closing, and shows
 * every MessageBoxMessage sent through the default messenger, passing this window to it.
 */
using System.Windows;
using common.wpf.Messages;
using GalaSoft.MvvmLight.Messaging;
using GS01Config.ViewModel;

namespace GS01Config
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Closing += (s, e) => { ViewModelLocator.Cleanup(); };

            Messenger.Default.Register<MessageBoxMessage>(this, msg => msg.ShowMessageBox(this));
        }
    }
}
