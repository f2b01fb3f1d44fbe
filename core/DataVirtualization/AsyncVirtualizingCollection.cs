using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace DataVirtualization
{
  /// <summary>
  /// A virtualizing list that fetches the count and the pages off the calling thread, and tells
  /// of the change on the synchronization context it was built on.
  /// </summary>
  public class AsyncVirtualizingCollection<T> : VirtualizingCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged where T : class
  {
    private readonly SynchronizationContext mSynchronizationContext = SynchronizationContext.Current;
    private bool mIsLoading;

    public AsyncVirtualizingCollection(IItemsProvider<T> _items_provider, int _page_size, int _page_timeout)
      : base(_items_provider, _page_size, _page_timeout)
    {
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsLoading
    {
      get { return mIsLoading; }
      private set
      {
        mIsLoading = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
      }
    }

    public override void Refresh()
    {
      base.Refresh();
      Post(() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
    }

    protected override void LoadCount()
    {
      IsLoading = true;
      Task.Run(() =>
      {
        int count = ItemsProvider.FetchCount();
        Post(() =>
        {
          Count = count;
          IsLoading = false;
          CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        });
      });
    }

    protected override void LoadPage(int _page)
    {
      IsLoading = true;
      Task.Run(() =>
      {
        IList<T> items = FetchPage(_page);
        Post(() =>
        {
          PopulatePage(_page, items);
          IsLoading = false;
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
