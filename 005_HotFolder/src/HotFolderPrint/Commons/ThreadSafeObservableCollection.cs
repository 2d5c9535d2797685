using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace HotFolderPrint.Commons
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: every change is carried out on
    /// the dispatcher of the thread that made it (the UI thread, in both programs), so the
    /// CollectionChanged events that bound views get are raised there.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher;

        public ThreadSafeObservableCollection()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void OnDispatcher(Action change)
        {
            if (_dispatcher.CheckAccess())
                change();
            else
                _dispatcher.Invoke(DispatcherPriority.Send, change);
        }

        protected override void ClearItems()
        {
            OnDispatcher(() => base.ClearItems());
        }

        protected override void InsertItem(int index, T item)
        {
            OnDispatcher(() => base.InsertItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnDispatcher(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void RemoveItem(int index)
        {
            OnDispatcher(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            OnDispatcher(() => base.SetItem(index, item));
        }
    }
}
