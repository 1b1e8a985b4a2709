/*
 * Trigger action that scrolls its attached TextBox to the end whenever the trigger fires.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace common.wpf.WpfUtils
{
    public class ScrollToBottomAction : TriggerAction<TextBox>
    {
        protected override void Invoke(object parameter)
        {
            AssociatedObject.ScrollToEnd();
        }
    }
}
