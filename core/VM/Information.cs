using System.Collections.ObjectModel;
using BLCommon;

namespace VM
{
  public enum InformationType
  {
    NORMAL,
    PERSISTENT,
  }

  public enum ErrorWarning_VM
  {
    UNKNOWN,
    SERVERLESS,
  }

  /// <summary>
  /// A text shown in the gallery's progress bar.
  /// </summary>
  public interface IInformation
  {
    string Text { get; set; }

    InformationType Type { get; set; }
  }

  public class Information : ViewModelBase, IInformation
  {
    private string mText;

    public string Text
    {
      get { return mText; }
      set { SetField(ref mText, value); }
    }

    public InformationType Type { get; set; }
  }

  /// <summary>
  /// A database problem raised while loading.
  /// </summary>
  public class InformationDatabaseError_VM : Information
  {
    public ErrorWarning_VM Warning { get; set; }
  }

  /// <summary>
  /// The program runs without its database.
  /// </summary>
  public class InformationNoDatabase_VM : Information
  {
  }

  /// <summary>
  /// A task shown while it runs.
  /// </summary>
  public class ActionBase : ViewModelBase, IAction
  {
    private bool mTaskInProgress;

    public bool TaskInProgress
    {
      get { return mTaskInProgress; }
      set { SetField(ref mTaskInProgress, value); }
    }
  }

  public class LoadingAction : ActionBase
  {
  }

  public class InitializingAction : ActionBase
  {
  }

  public class ExportAction : ActionBase
  {
  }

  /// <summary>
  /// The informations and actions a view shows.
  /// </summary>
  public class InformationContainer
  {
    public ObservableCollection<object> Information { get; } = new ObservableCollection<object>();

    public static IAction CreateLoadingAction()
    {
      return new LoadingAction();
    }

    public static IAction CreateInitializingAction()
    {
      return new InitializingAction();
    }

    public static IAction CreateExportAction()
    {
      return new ExportAction();
    }

    public void AddInformation(object _information)
    {
      if (_information != null && !Information.Contains(_information))
      {
        Information.Add(_information);
      }
    }

    /// <summary>
    /// An information that stays shown for as long as the view.
    /// </summary>
    public void AddPersistentInformation(object _information)
    {
      if (_information is IInformation information)
      {
        information.Type = InformationType.PERSISTENT;
      }

      AddInformation(_information);
    }
  }

  public interface IViewModel
  {
    bool CanCommandExecute { get; }

    InformationContainer InformationContainer { get; }

    void ForceCurrentPatientRefresh();
  }

  /// <summary>
  /// The gallery's view model while it has none of its own: it shows the running actions only.
  /// </summary>
  public class PlainViewModel : IViewModel
  {
    public bool CanCommandExecute
    {
      get { return false; }
    }

    public InformationContainer InformationContainer { get; } = new InformationContainer();

    public void ForceCurrentPatientRefresh()
    {
    }
  }
}
