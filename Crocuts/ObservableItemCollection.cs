using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Crocuts
{
    /// <summary>
    /// An ObservableCollection that also raises CollectionItemChanged when one of its items raises
    /// PropertyChanged. The event's action is Reset, never Add or Remove, so a handler shared with
    /// CollectionChanged does not count an item change as an add or a delete.
    /// </summary>
    public class ObservableItemCollection<T> : ObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionItemChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CollectionItemChanged != null)
            {
                CollectionItemChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
