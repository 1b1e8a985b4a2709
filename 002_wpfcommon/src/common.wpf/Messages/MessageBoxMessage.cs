using System;
using System.Windows;
using common.Utilities;

namespace common.wpf.Messages
{
    /// <summary>
    /// Asks the window that receives it to show a message box: a caption, a text and, for a failure, the exception.
    /// </summary>
    public class MessageBoxMessage
    {
        public MessageBoxMessage(string text)
            : this(null, text, null)
        {
        }

        public MessageBoxMessage(string caption, string text)
            : this(caption, text, null)
        {
        }

        public MessageBoxMessage(string caption, Exception exception)
            : this(caption, null, exception)
        {
        }

        public MessageBoxMessage(string caption, string text, Exception exception)
        {
            Caption = caption;
            Text = text;
            Exception = exception;
        }

        public string Caption { get; }

        public string Text { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Shows the message box over <paramref name="owner"/>, on its UI thread (messages are sent from any thread).
        /// </summary>
        public void ShowMessageBox(Window owner)
        {
            var text = Exception == null ? Text : string.IsNullOrEmpty(Text) ? Exception.Message : Text + "\n\n" + Exception.Message;
            var image = Exception == null ? MessageBoxImage.Information : MessageBoxImage.Error;
            owner.Dispatcher.SafeUIInvoke(() => MessageBox.Show(owner, text ?? "", Caption ?? "", MessageBoxButton.OK, image));
        }
    }
}
