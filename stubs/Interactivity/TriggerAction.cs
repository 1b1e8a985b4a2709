// Stand-in for System.Windows.Interactivity's TriggerAction<T> (the Blend SDK assembly is not served by the package
// registry): an action attached to one element of type T, run with a parameter when its trigger fires.
namespace System.Windows.Interactivity
{
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected abstract void Invoke(object parameter);
    }
}
