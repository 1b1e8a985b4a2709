/*
 * Extends ObservableCollection so that changes and change notifications run through the
 * IoC-registered IDispatcher's CheckBeginInvokeOnUI. That keeps bound UI views updated on the UI
 * thread.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace common.Utilities
{
    public class ObservableUICollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Clearing and refilling happen inside one dispatched action, so the UI never sees a
        /// half-replaced list; newItems is enumerated inside that action, not at call time.
        /// </summary>
        public void Replace(IEnumerable<T> newItems)
        {
            Dispatcher.CheckBeginInvokeOnUI(() =>
            {
                Clear();
                foreach (var i in newItems)
                {
                    Add(i);
                }
            });
        }


        /// <summary>
        /// Resolved from IoC on every access, so a dispatcher must be registered before any change
        /// is made.
        /// </summary>
        private IDispatcher Dispatcher => IoC.Get<IDispatcher>();

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                Dispatcher.CheckBeginInvokeOnUI(()=> base.OnCollectionChanged(e));
            }
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                Dispatcher.CheckBeginInvokeOnUI(() => base.OnPropertyChanged(e));
            }
        }

        public void SafeUIClear()
        {
            Dispatcher.CheckBeginInvokeOnUI(Clear);
        }

        public void SafeUIAdd(T currentItem)
        {
            Dispatcher.CheckBeginInvokeOnUI(()=>Add(currentItem));
        }

        /// <summary>
        /// A null sequence is ignored, and each element is dispatched as its own add.
        /// </summary>
        public void SafeUIAddRange(IEnumerable<T> listOfElements)
        {
            if (listOfElements == null)
                return;
            foreach (var o in listOfElements)
            {
                SafeUIAdd(o);
            }
        }
    }
}
