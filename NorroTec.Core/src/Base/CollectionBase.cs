/*
 * Extends ObservableCollection with adds that raise a single Reset notification instead of one Add
 * event per item.
 */
using System.Collections.Generic;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using NorroTec.Core.Model;

namespace NorroTec.Core.Base
{
    public class CollectionBase<T> : ObservableCollection<T> 
    {
        public CollectionBase()
            : base()
        { }
        public CollectionBase(IEnumerable<T> collection)
            : base(collection)
        { }

        public void Additem(T item)
        {
            // CheckReentrancy throws if a CollectionChanged handler changes the collection during
            // notification; writing to Items skips per-item events, and Refresh then tells bound
            // views to reload.
            CheckReentrancy();

            Items.Add(item);
            Refresh();
        }

        public void AddRange(IEnumerable<T> collection)
        {
            CheckReentrancy();

            foreach (T item in collection)
                Items.Add(item);

            Refresh();
        }

        public void Refresh()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }


}
