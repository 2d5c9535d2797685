// Stand-in for the SmartThreadPool library (namespace Amib.Threading), which NuGet does not serve.
// Only what WebProviders.webProvider calls: a pool that runs each queued work item on a pool
// thread, and a result handle that tells whether the item is done and lets it be cancelled.
using System.Threading;

namespace Amib.Threading
{
    /// <summary>A work item without arguments.</summary>
    public delegate void Action();

    /// <summary>Handle of one queued work item.</summary>
    public interface IWorkItemResult
    {
        bool IsCompleted { get; }
        bool IsCanceled { get; }
        /// <summary>Marks the item cancelled; a running worker sees it through IsCanceled.</summary>
        bool Cancel();
    }

    /// <summary>Runs queued work items on the process thread pool.</summary>
    public class SmartThreadPool
    {
        public IWorkItemResult QueueWorkItem(Action callback)
        {
            return Queue(delegate { callback(); });
        }

        public IWorkItemResult QueueWorkItem<T>(System.Action<T> callback, T arg)
        {
            return Queue(delegate { callback(arg); });
        }

        private static IWorkItemResult Queue(System.Action work)
        {
            Internal.WorkItem item = new Internal.WorkItem(work);
            ThreadPool.QueueUserWorkItem(delegate { item.Run(); });
            return item;
        }
    }
}

namespace Amib.Threading.Internal
{
    /// <summary>One work item and its state.</summary>
    internal class WorkItem : IWorkItemResult
    {
        private readonly System.Action _work;
        private volatile bool _completed;
        private volatile bool _canceled;

        internal WorkItem(System.Action work)
        {
            _work = work;
        }

        public bool IsCompleted { get { return _completed; } }
        public bool IsCanceled { get { return _canceled; } }

        public bool Cancel()
        {
            if (_completed)
                return false;
            _canceled = true;
            return true;
        }

        internal void Run()
        {
            try
            {
                // An item cancelled before it started is dropped, as the pool does for queued items.
                if (!_canceled)
                    _work();
            }
            catch
            {
                // An exception ends the work item only, never the pool thread.
            }
            finally
            {
                _completed = true;
            }
        }
    }
}
