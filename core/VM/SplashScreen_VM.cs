using System.Collections.Generic;
using System.ComponentModel;
using DM;

namespace VM
{
  /// <summary>
  /// Pages shown one at a time.
  /// </summary>
  public interface INavigate : INotifyPropertyChanged
  {
    bool HasNextPage { get; }

    bool HasPreviousPage { get; }

    /// <summary>
    /// Moves to the next page and returns it; null when there is none.
    /// </summary>
    object NextPage();

    object PreviousPage();
  }

  /// <summary>
  /// The About page and the quick-guide pages.
  /// </summary>
  public class SplashScreen_VM : ViewModelBase, INavigate
  {
    private readonly SetupDM mSetupDM;
    private IList<object> mPages = new List<object>();
    private int mIndex;

    public SplashScreen_VM(SetupDM _setup_dm)
    {
      mSetupDM = _setup_dm;
    }

    public string Title { get; set; }

    public string AssemblyVersion { get; set; }

    /// <summary>
    /// The licence's activation key the About page shows.
    /// </summary>
    public string ActivationKey
    {
      get { return mSetupDM?.ActivationKey; }
    }

    public object CurrentPage
    {
      get { return mIndex < mPages.Count ? mPages[mIndex] : null; }
    }

    public bool HasNextPage
    {
      get { return mIndex + 1 < mPages.Count; }
    }

    public bool HasPreviousPage
    {
      get { return mIndex > 0; }
    }

    public void ApplyPages(IList<object> _pages)
    {
      mPages = _pages ?? new List<object>();
      MoveTo(0);
    }

    public object NextPage()
    {
      return HasNextPage ? MoveTo(mIndex + 1) : null;
    }

    public object PreviousPage()
    {
      return HasPreviousPage ? MoveTo(mIndex - 1) : null;
    }

    private object MoveTo(int _index)
    {
      mIndex = _index;
      NotifyPropertyChanged(nameof(CurrentPage));
      NotifyPropertyChanged(nameof(HasNextPage));
      NotifyPropertyChanged(nameof(HasPreviousPage));
      return CurrentPage;
    }
  }
}
