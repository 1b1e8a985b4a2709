// Stand-in for GalaSoft.MvvmLight.Views.IDialogService (MvvmLight is not served by the package registry): the dialogs a
// view model asks for; common.wpf implements it over WPF's MessageBox.
using System;
using System.Threading.Tasks;

namespace GalaSoft.MvvmLight.Views
{
    public interface IDialogService
    {
        Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback);

        Task ShowMessageBox(string message, string title);

        Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback);
    }
}
