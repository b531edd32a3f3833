using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common.Core.Tools
{
    /// <summary>
    /// An ObservableCollection that adds or replaces a range of items with one notification.
    /// </summary>
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast()
        {
        }

        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Inserts the items, in their order, before the first one. With reset the range is
        /// announced as a Reset, otherwise as one Add of all the items.
        /// </summary>
        public void AddRangeTop(List<T> items, bool reset)
        {
            insertRange(0, items, reset);
        }

        public void AddRangeBottom(List<T> items, bool reset)
        {
            insertRange(Count, items, reset);
        }

        public void Reset(IEnumerable<T> items)
        {
            CheckReentrancy();
            var list = items.ToList();
            Items.Clear();
            foreach (var item in list)
                Items.Add(item);

            raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void insertRange(int index, List<T> items, bool reset)
        {
            CheckReentrancy();
            for (int i = 0; i < items.Count; i++)
                Items.Insert(index + i, items[i]);

            raise(reset
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
        }

        private void raise(NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(args);
        }
    }
}
