/*
 * Extends the paged list so that the count and each page are fetched on a thread-pool task. Each
 * result is applied, and a Reset change raised, on the synchronization context that was current
 * when the list was built. When there was no context, this happens directly on the fetching
 * thread. Until a fetch finishes, the base list reports a count of 0 and null items.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

namespace DataVirtualization
{
  /// <summary>
  /// A virtualizing list that fetches the count and the pages off the calling thread, and tells
  /// of the change on the synchronization context it was built on.
  /// </summary>
  public class AsyncVirtualizingCollection<T> : VirtualizingCollection<T>, INotifyCollectionChanged where T : class
  {
    /// <summary>
    /// Captured by the field initializer, so events reach the UI thread only if the list is built
    /// on that thread.
    /// </summary>
    private readonly SynchronizationContext mSynchronizationContext = SynchronizationContext.Current;

    public AsyncVirtualizingCollection(IItemsProvider<T> _items_provider, int _page_size, int _page_timeout)
      : base(_items_provider, _page_size, _page_timeout)
    {
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public override void Refresh()
    {
      base.Refresh();
      Post(() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
    }

    protected override void LoadCount()
    {
      Task.Run(() =>
      {
        int count = ItemsProvider.FetchCount();
        Post(() =>
        {
          Count = count;
          CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        });
      });
    }

    protected override void LoadPage(int _page)
    {
      Task.Run(() =>
      {
        IList<T> items = FetchPage(_page);
        // PopulatePage stores the items only if the page is still held, so a page dropped by
        // cleanup or Refresh before its fetch ends is discarded.
        Post(() =>
        {
          PopulatePage(_page, items);
          CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        });
      });
    }

    private void Post(System.Action _action)
    {
      if (mSynchronizationContext == null)
      {
        _action();
      }
      else
      {
        mSynchronizationContext.Post(state => _action(), null);
      }
    }
  }
}
