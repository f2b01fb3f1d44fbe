/*
 * Presents a provider's items as a read-only list. The count is loaded on the first read of Count,
 * and each page of PageSize items on the first read of an index in it. Every indexed read records
 * the page's touch time and then drops pages, other than page 0, untouched for more than
 * PageTimeout milliseconds. mPages and mPageTouchTimes are changed together under the lock on
 * mPages. LoadCount and LoadPage are the overridable fetch steps, and PopulatePage stores a
 * fetched page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DataVirtualization
{
  /// <summary>
  /// Gives the count of the items and pages of them.
  /// </summary>
  public interface IItemsProvider<T>
  {
    int FetchCount();

    IList<T> FetchRange(int _start_index, int _count);
  }

  /// <summary>
  /// A read-only list whose items are fetched a page at a time, when first read. Pages not read
  /// for longer than the page timeout are dropped.
  /// </summary>
  public class VirtualizingCollection<T> : IList<T>, IList, IDisposable where T : class
  {
    private readonly Dictionary<int, IList<T>> mPages = new Dictionary<int, IList<T>>();
    private readonly Dictionary<int, DateTime> mPageTouchTimes = new Dictionary<int, DateTime>();
    /// <summary>
    /// -1 means the count is not yet known; Refresh sets it back to -1.
    /// </summary>
    private int mCount = -1;

    public VirtualizingCollection(IItemsProvider<T> _items_provider, int _page_size, int _page_timeout)
    {
      ItemsProvider = _items_provider;
      PageSize = _page_size;
      PageTimeout = _page_timeout;
    }

    public IItemsProvider<T> ItemsProvider { get; }

    public int PageSize { get; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public int PageTimeout { get; }

    public int Count
    {
      get
      {
        if (mCount == -1)
        {
          // Set to 0 before LoadCount, so reads while an asynchronous count is pending return 0
          // and do not start another load.
          mCount = 0;
          LoadCount();
        }
        return mCount;
      }
      protected set { mCount = value; }
    }

    public T this[int _index]
    {
      get
      {
        // With PageSize 20, index 45 is page 2, offset 5.
        int page = _index / PageSize;
        int offset = _index % PageSize;

        RequestPage(page);
        CleanUpPages();

        lock (mPages)
        {
          // Null while the page's fetch is pending, because its entry holds the null placeholder,
          // or when the offset lies past the end of a short last page.
          return mPages.TryGetValue(page, out IList<T> items) && items != null && offset < items.Count ? items[offset] : null;
        }
      }
      set { throw new NotSupportedException(); }
    }

    object IList.this[int _index]
    {
      get { return this[_index]; }
      set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Forgets the count and the pages, so that they are fetched again.
    /// </summary>
    public virtual void Refresh()
    {
      lock (mPages)
      {
        mPages.Clear();
        mPageTouchTimes.Clear();
      }
      mCount = -1;
    }

    public void Dispose()
    {
      Refresh();
    }

    #region Pages

    protected virtual void LoadCount()
    {
      Count = ItemsProvider.FetchCount();
    }

    protected virtual void LoadPage(int _page)
    {
      PopulatePage(_page, FetchPage(_page));
    }

    protected IList<T> FetchPage(int _page)
    {
      // Page 2 with PageSize 20 asks for items 40 to 59; a shorter result is handled by the
      // indexer's offset check.
      return ItemsProvider.FetchRange(_page * PageSize, PageSize);
    }

    protected void PopulatePage(int _page, IList<T> _items)
    {
      lock (mPages)
      {
        // Stored only while the placeholder is still held, so results for a page cleared by
        // Refresh or cleanup in the meantime are thrown away.
        if (mPages.ContainsKey(_page))
        {
          mPages[_page] = _items;
        }
      }
    }

    private void RequestPage(int _page)
    {
      bool load;
      lock (mPages)
      {
        load = !mPages.ContainsKey(_page);
        if (load)
        {
          // The null placeholder marks the page as loading, so later reads of the same page do not
          // start a second fetch.
          mPages.Add(_page, null);
        }
        mPageTouchTimes[_page] = DateTime.Now;
      }

      // LoadPage runs outside the lock, so other threads can read loaded pages while the fetch
      // runs.
      if (load)
      {
        LoadPage(_page);
      }
    }

    private void CleanUpPages()
    {
      lock (mPages)
      {
        foreach (int page in mPageTouchTimes.Keys.ToList())
        {
          // Page 0 is never dropped. A page just read has a fresh touch time, so the page that
          // triggered cleanup survives it.
          if (page != 0 && (DateTime.Now - mPageTouchTimes[page]).TotalMilliseconds > PageTimeout)
          {
            mPages.Remove(page);
            mPageTouchTimes.Remove(page);
          }
        }
      }
    }

    #endregion

    #region Read-only list

    public IEnumerator<T> GetEnumerator()
    {
      // Count is read again on each step, and every item read may fetch a page and run cleanup.
      for (int i = 0; i < Count; i++)
      {
        yield return this[i];
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public bool Contains(T _item)
    {
      return false;
    }

    bool IList.Contains(object _item)
    {
      return false;
    }

    public int IndexOf(T _item)
    {
      return -1;
    }

    int IList.IndexOf(object _item)
    {
      return -1;
    }

    public void CopyTo(T[] _array, int _index)
    {
      for (int i = 0; i < Count; i++)
      {
        _array[_index + i] = this[i];
      }
    }

    void ICollection.CopyTo(Array _array, int _index)
    {
      throw new NotSupportedException();
    }

    public bool IsReadOnly
    {
      get { return true; }
    }

    bool IList.IsFixedSize
    {
      get { return false; }
    }

    object ICollection.SyncRoot
    {
      get { return this; }
    }

    bool ICollection.IsSynchronized
    {
      get { return false; }
    }

    public void Add(T _item)
    {
      throw new NotSupportedException();
    }

    int IList.Add(object _item)
    {
      throw new NotSupportedException();
    }

    public void Insert(int _index, T _item)
    {
      throw new NotSupportedException();
    }

    void IList.Insert(int _index, object _item)
    {
      throw new NotSupportedException();
    }

    public bool Remove(T _item)
    {
      throw new NotSupportedException();
    }

    void IList.Remove(object _item)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int _index)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
