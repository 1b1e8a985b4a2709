/*
 * Extends ObservableUICollection so that a property change on any item is reported as a Replace of
 * that item. Item subscriptions are added and removed from CollectionChanged, and ClearItems
 * handles clearing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace common.Utilities
{
    public sealed class TrulyObservableUICollection<T> : ObservableUICollection<T> 
        where T : INotifyPropertyChanged
    {
        public TrulyObservableUICollection()
        {
            // Attached before any item is added, so items passed to the second constructor are
            // subscribed too.
            CollectionChanged += FullObservableCollectionCollectionChanged;
        }

        public TrulyObservableUICollection(IEnumerable<T> pItems) : this()
        {
            foreach (var item in pItems)
            {
                SafeUIAdd(item);
            }
        }
        

        private void FullObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                //Add listener to each added item
                item.PropertyChanged += ItemPropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                //Remove listener to each removed item
                item.PropertyChanged -= ItemPropertyChanged;
            }
        }

        protected override void ClearItems()
        {
            // a Reset carries no OldItems: stop listening to the cleared items here
            var clearedItems = new List<T>(this);
            // The snapshot above is taken first because the collection is empty once
            // base.ClearItems returns.
            base.ClearItems();
            foreach (var item in clearedItems)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
        }

        /// <summary>
        /// Reports the item as both old and new at its first index, so the handler above subscribes
        /// and then unsubscribes it once, leaving its subscription count unchanged.
        /// </summary>
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender));
            OnCollectionChanged(args);
        }

    }
}
