namespace Telvivel.Commands
{
  using System;
  using System.Windows.Input;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.ComponentModel;
  using NewBL;
  using VM.NewViewModel;

  using VM;
  using VM.ViewerViewModel;

  using System.Windows.Automation;
  using System.Windows.Threading;
  using Usuals;
  using Telvivel.Controls;
  using Log;

  /// <summary>
  /// Represents a command for the navigation within the history stack of the pages.
  /// </summary>
  public class NavigationCommand : ICommand
  {
    /// <summary>
    /// Starts false, so next and previous stay disabled until the navigator raises a change of
    /// HasNextPage or HasPreviousPage.
    /// </summary>
    private bool mCanExecute;

    public NavigationCommand(INavigate _navigator, Frame _frame)
    {
      // Both are required, since every derived command navigates the frame using the navigator's
      // pages.
      if (_navigator == null || _frame == null)
        throw new Exception();

      Navigator = _navigator;
      Frame = _frame;
      Navigator.PropertyChanged += Navigator_PropertyChanged;
    }
    /// <summary>
    /// Defines whether the command can be executed.
    /// </summary>
    public bool CanExecuteCommand
    {
      get
      { return mCanExecute; }
      set
      {
        // CanExecuteChanged is raised only on an actual change.
        if (mCanExecute != value)
        {
          mCanExecute = value;
          NotifyCanExecuteChanged();
        }
      }
    }
    ///<summary>
    /// Specifies whether this command can be executed in its current state.
    /// </summary>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public virtual bool CanExecute(object parameter)
    {
      return CanExecuteCommand;
    }

    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Defines the method to be called when the command is invoked.
    /// </summary>
    /// <param name="parameter"></param>
    public virtual void Execute(object parameter)
    {
      // Derived commands must override this; the base has no navigation direction.
      throw new NotImplementedException();
    }

    /// <summary>
    /// Navigator property change event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public virtual void Navigator_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Derived commands must override this, because the base constructor subscribes it to the
      // navigator.
      throw new NotImplementedException();
    }

    protected INavigate Navigator { get; set; }
    protected Frame Frame { get; set; }


    /// <summary>
    /// Notifies the UI that the command execution status has changed.
    /// </summary>
    private void NotifyCanExecuteChanged()
    {
      if (CanExecuteChanged != null)
        CanExecuteChanged(this, new EventArgs());
    }
  }
  /// <summary>
  /// Represents a command for the navigation to the next view.
  /// </summary>

  public class NavigateNextCommand : NavigationCommand
  {
    public NavigateNextCommand(INavigate _navigator, Frame _frame)
      : base(_navigator, _frame)
    {

    }

    /// <summary>
    /// Navigates to the next Navigator view.
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
      var page = Navigator.NextPage();

      // A null page leaves the frame where it is.
      if (page != null)
        Frame.NavigationService.Navigate(page);
    }

    /// <summary>
    /// Navigation property change event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public override void Navigator_PropertyChanged(object _sender, PropertyChangedEventArgs _e)
    {
      // Events whose sender does not evaluate to this command's navigator are ignored.
      if (Navigator != _sender.SenderEvaluate<INavigate>())
        return;

      switch (_e.PropertyName)
      {
        case "HasNextPage":
          CanExecuteCommand = Navigator.HasNextPage;
          break;
      }
    }
  }

  /// <summary>
  /// Represents a command for the navigation to the previous view.
  /// </summary>

  public class NavigatePreviousCommand : NavigationCommand
  {
    public NavigatePreviousCommand(INavigate _navigator, Frame _frame)
      : base(_navigator, _frame)
    {
    }
    /// <summary>
    /// Navigates to the previous view.
    /// </summary>
    /// <param name="parameter"></param>
    public override void Execute(object parameter)
    {
      var page = Navigator.PreviousPage();

      if (page != null)
        Frame.NavigationService.Navigate(page);
    }

    /// <summary>
    /// Navigation property change event handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public override void Navigator_PropertyChanged(object _sender, PropertyChangedEventArgs _e)
    {
      if (Navigator != _sender.SenderEvaluate<INavigate>())
        return;

      switch (_e.PropertyName)
      {
        case "HasPreviousPage":
          CanExecuteCommand = Navigator.HasPreviousPage;
          break;
      }
    }
  }

  /// <summary>
  /// Command launching when Enter is pressed in the isoline edit box
  /// </summary>
  public class OnEnterIsolineEditBoxCommand : ICommand
  {
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    public OnEnterIsolineEditBoxCommand()
    { }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Executes the Command 
    /// </summary>
    /// <param name="parameter">the text edit box</param>
    public void Execute(object parameter)
    {
      // Parameters other than a TextBoxEx are ignored.
      if (parameter is TextBoxEx)
      {
        var textBox = parameter as TextBoxEx;
        var imageViewModel = this.GetImageViewModel();
        var plan = imageViewModel?.Plan;

        // An isoline is added only when UpdateExpresion returns false and a plan is available. The
        // expression update runs even when no image view model is found.
        var is_text_ok = textBox.UpdateExpresion();
        if (!is_text_ok)
        {
          if (plan != null)
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
              {
                var addIsolineCommand = new AddIsolineCommand();
                addIsolineCommand.Execute(plan);
              }),
              DispatcherPriority.ApplicationIdle);
        }
      }
    }

    private ImageView_VM GetImageViewModel()
    {
      // Any missing link in the chain yields null.
      ImageView_VM vm = ((Application.Current as App)?.MainWindow as MainWindow)?.WA?.ViewControl?.DataContext as ImageView_VM;
      return vm;
    }
  }



  /// <summary>
  /// Refresh database command
  /// </summary>
  public class RefreshDatabase : ICommand
  {
    public RefreshDatabase()
    { }

    /// <summary>
    /// Handlers are discarded and the event never fires, so the UI is not told when the setup state
    /// behind CanExecute changes.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Can the Command be executed?
    /// </summary>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public bool CanExecute(object parameter)
    {
      BL.ISetupBL setupBL = (Application.Current as App).DataFramework.SetupBL;
      if (setupBL == null)
        return false;

      // Refresh is offered only when there is no predefined watch folder, the database is enabled,
      // and the setup reports a server.
      if (setupBL.IsPredefinedFolderToWatch())
        return false;
      if (setupBL.IsDatabaseDisabled())
        return false;

      return setupBL.GetIsServer();
    }

    /// <summary>
    /// Executes the Command 
    /// </summary>
    /// <param name="parameter"></param>
    public void Execute(object parameter)
    {
      // Only the server check is repeated here, and a missing SetupBL counts as not a server.
      if ((Application.Current as App).DataFramework.SetupBL?.GetIsServer() ?? false)
      {
        App app = Application.Current as App;
        string message_box_title = app.TryFindResource("REFRESH_DB") as string;
        // Only a Yes answer refreshes. A missing resource string leaves the title or text empty.
        if (MessageBox.Show(app.TryFindResource("DB_WILL_BE_REFRESHED") as string, message_box_title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
          // Refreshing db is an user intention. It is necessary to make something due to the user request - it is necessary to reset the "do not show" flag.
        {
          LogManager.GetLogger()?.Info("User action: Reset database");
          app?.DataFramework?.SetupBL.SetDoNotShowDbProblemWindow(false);
          app.RefreshDbAndPopulate();

        }
      }
    }
  }

  /// <summary>
  /// Refresh from folders command
  /// </summary>
  public class RefreshFromFolders : ICommand
  {
    public bool CanExecute(object parameter)
    {
      BL.DataFramework df = (Application.Current as App)?.DataFramework;
      if (df == null)
        return false;
      // Disabled while the data framework is still initializing.
      if (df.InitializeInProgress)
      {
        return false;
      }

      return true;
    }

    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Executes the Command 
    /// </summary>
    /// <param name="parameter"></param>
    public void Execute(object parameter)
    {
      LogManager.GetLogger()?.Info("User action: Refresh");
      App app = Application.Current as App;
      if (app == null)
        return;

      var galleryVM_raw = ((app.MainWindow as MainWindow)?.GalleryViewControl.DataContext as VM.IViewModel);

      // Nothing is refreshed when the gallery view model is missing or reports that commands
      // cannot run.
      if (!(galleryVM_raw?.CanCommandExecute ?? false))
        return;

      galleryVM_raw?.ForceCurrentPatientRefresh();
      app.PopulatePatientsVirtualList();
    }
  }


  /// <summary>
  /// Base command to remove an isoline
  /// </summary>
  public partial class RemoveIsolineCommand : ICommand
  {
    public RemoveIsolineCommand()
    {
      // Null when the current application is not the App.
      TheApp = Application.Current as App;
    }
    public bool CanExecute(object parameter)
    {
      return true;
    }

    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }


    protected App TheApp { get; set; }
  }

  /// <summary>
  /// Command to remove an uninitialized isoline.
  /// </summary>
  public partial class RemoveUnitializedIsolineCommand : RemoveIsolineCommand
  {
    public RemoveUnitializedIsolineCommand()
    {
    }
  }

  /// <summary>
  ///  Command to scroll the slice down
  /// </summary>
  class ScrollSliceDownCommand : ICommand
  {
    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Called when ScrollSliceDown is pushed. Scrolls the slice down.
    /// </summary>
    /// <param name="parameter">image view model.</param>
    public void Execute(object parameter)
    {
      if (parameter is VM.ViewerViewModel.ImageView_VM)
      {
        // Parameters other than an image view model are ignored.
        var vm = parameter as ImageView_VM;
        vm.ScrollSliceDown();
      }

    }
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

  }

  /// <summary>
  ///  Command to scroll the slice up
  /// </summary>
  class ScrollSliceUpCommand : ICommand
  {
    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Called when ScrollSliceUp is pushed. Scrolls the slice up.
    /// </summary>
    /// <param name="parameter">image view model.</param>
    public void Execute(object parameter)
    {
      if (parameter is VM.ViewerViewModel.ImageView_VM)
      {
        var vm = parameter as ImageView_VM;
        vm.ScrollSliceUp();
      }

    }
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

  }

  public class SelectDeselectAllCommand : ICommand
  {
    private bool                      mCanExecute = true;
    private PropertyChangedEventHandler mSelectionManagerPropertyChanged;

    public SelectDeselectAllCommand()
    {
      TheApp = Application.Current as App;

      // Without an App or a MainWindow, nothing is subscribed, so CanExecuteCommand keeps its
      // initial value for the life of the command.
      if (TheApp == null)
        return;

      MainWindow = TheApp?.MainWindow as MainWindow;
      if (MainWindow == null)
        return;

      mSelectionManagerPropertyChanged = EventTools.PropertyChangedEventHandlerDispatched(new EventHandler<PropertyChangedEventArgs>(SelectionManagerPropertyChanged));
      // The selection manager is picked up from two places: when the App's GalleryViewModel
      // changes, and when the main window has loaded.
      TheApp.PropertyChanged                  += AppPropertyChanged;
      MainWindow.Loaded                   += MainWindow_Loaded;
    }

    public bool CanExecuteCommand
    {
      get { return mCanExecute; }
      set
      {
        if (mCanExecute != value)
        {
          mCanExecute = value;
          NotifyCanExecuteChanged();
        }
      }
    }

    public bool CanExecute(object parameter)
    {
      return CanExecuteCommand;
    }

    public ISelectionManager SelectionManager { get; set; }

    public event EventHandler CanExecuteChanged;

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// Execute the Command 
    /// </summary>
    /// <param name="parameter"> Select or Deselect </param>
    public virtual void Execute(object parameter)
    {
      // The parameter goes through Convert.ToBoolean: null gives false, the strings "True" and
      // "False" are parsed, and other strings throw FormatException.
      var vm = GetViewModel();
      if (vm == null)
        return;

      // get value
      var value = Convert.ToBoolean(parameter);

      // if none selected
      if (!vm.SelectionManager.AllSelected.HasValue)
      {
        value = true;
      }
      IEnumerable<ISelectable> list = vm.PatientList;
      vm.SelectionManager.SelectAll(value, list);
    }

    private App TheApp { get; set; }
    private MainWindow MainWindow { get; set; }

    private void NotifyCanExecuteChanged()
    {
      CanExecuteChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Gets the gallery view model.
    /// </summary>
    /// <returns>Gallery view model</returns>
    protected GalleryViewModel GetViewModel()
    {
      return TheApp.GalleryViewModel;
    }
    //----------------------------------------------------------------------------------------------
    private void TheApp_SelectionManagerChanged(object sender, EventTools.AddedEventArgs<object> _e)
    {
      var selectionManager = _e.ObjectAdded as ISelectionManager;

      UpdateSelectionManager(selectionManager);
    }

    private void AppPropertyChanged(object _sender, PropertyChangedEventArgs _e)
    {
      if (_e.PropertyName == "GalleryViewModel")
      {
        // relate command's "CanExecute" with selection state.
        UpdateSelectionManager(TheApp.GalleryViewModel.SelectionManager);
      }
    }

    private void SelectionManagerPropertyChanged(object _sender, PropertyChangedEventArgs _e)
    {
      var sender = _sender.SenderEvaluate<ISelectionManager>();
      if (sender != null)
      {
        switch (_e.PropertyName)
        {
          case "IsAnySelection":
            // Once a manager is subscribed, the command is enabled only while something is
            // selected.
            CanExecuteCommand = sender.IsAnySelection;
            break;
        }
      }
    }

    private void UpdateSelectionManager(ISelectionManager _new_selection_manager)
    {
      // Passing the current manager again is a no-op, so its handler is never attached twice.
      if (SelectionManager == _new_selection_manager)
        return;

      //unsubscribe
      if (SelectionManager != null)
      {
        // Removal works only with the same delegate instance that was added, which is why the
        // wrapped handler is kept in a field.
        SelectionManager.PropertyChanged -= mSelectionManagerPropertyChanged;
        SelectionManager = null;
      }

      if (_new_selection_manager == null)
        return;

      //subscribe
      SelectionManager = _new_selection_manager;

      SelectionManager.PropertyChanged += mSelectionManagerPropertyChanged;

    }


    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      var selectionManager = (this.MainWindow?.GalleryViewControl?.DataContext as GalleryViewModel)?.SelectionManager;

      UpdateSelectionManager(selectionManager);
    }
  }
  /// <summary>
  /// Clear Selection command
  /// </summary>
  public class ClearSelectionCommand : SelectDeselectAllCommand
  {
    public ClearSelectionCommand()
    {
      // Starts disabled and is enabled only when the subscribed selection manager reports a
      // selection.
      CanExecuteCommand = false;
    }

    /// <summary>
    /// Execute the Command 
    /// </summary>
    /// <param name="parameter"> Select or Deselect </param>
    public override void Execute(object parameter)
    {
      var vm = GetViewModel();
      if (vm == null)
        return;
      
      IEnumerable<ISelectable> list = vm.PatientList;
      // Always deselects, whatever the parameter.
      vm.SelectionManager.SelectAll(false, list);
    }
  }

  /// <summary>
  /// Selection Command
  /// </summary>
  class SelectionCommand : ICommand
  {
    public SelectionCommand()
    { }

    /// <summary>
    /// Method that determines whether the command can execute in the current state.
    /// </summary>
    /// <param name="parameter">Can Execute - always true</param>
    /// <returns></returns>
    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Executes the Command 
    /// </summary>
    /// <param name="parameter"> Edit, Begin </param>
    public void Execute(object parameter)
    {
      // The parameter may be a model item or a view model item; when it resolves to nothing, no
      // selection changes.
      var obj = GetSelectableItem(parameter);
      if (obj == null)
        return;
      this.GetSelectionManager()?.SelectionToggle(obj);
    }
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Gets the selection manager of the gallery view model
    /// </summary>
    /// <returns></returns>
    private ISelectionManager GetSelectionManager()
    {
      App app = Application.Current as App;
      if (app == null)
        return null;

      // The manager is read from the gallery's DataContext on every call, so it follows a replaced
      // view model.
      var gallery_vm = (app.MainWindow as MainWindow)?.GalleryViewControl?.DataContext as VM.GalleryViewModel;
      var selection_manager = gallery_vm?.SelectionManager;
      return selection_manager;
    }

    /// <summary>
    /// Gets the selectable item if source is the model.
    /// If source is an item - get the model item.
    /// </summary>
    /// <param name="_item">Item</param>
    /// <returns></returns>
    private object GetSelectableItem(object _item)
    {
      object sel_item = null;
      // object is model item
      if (_item is ISelectable)
      {
        sel_item = _item;
      }
      // if it is an item - read the parameters from the item to set the model item
      else
      {
        NodeType       type = default(NodeType);
        long?             db_id = null;
        long?             patient_id = null;
        // Matching is on the exact runtime type name, so a subclass with a different name falls to
        // default and yields no selectable item.
        switch (_item.GetType().Name)
        {
          case "PatientVM"    : var pvm   = _item as PatientVM;    db_id = pvm.DbID; patient_id = pvm.DbID;                       if (patient_id.HasValue)  { type = pvm.NodeType; }        break;
          case "PlanVM"       : var plvm  = _item as PlanVM;       db_id = plvm.DbID; patient_id = plvm.PatientID;                if (patient_id.HasValue)  { type = plvm.NodeType; }       break;
          case "DoseVM"       : var dvm   = _item as DoseVM;       db_id = dvm.DbID; patient_id = dvm.PatientID;                  if (patient_id.HasValue)  { type = dvm.NodeType; }        break;
          case "RTImageVM"    : var rtivm = _item as RTImageVM;    db_id = rtivm.DbID; patient_id = rtivm.PatientID;              if (patient_id.HasValue)  { type = rtivm.NodeType; }      break;
          case "StructureSetVM":var rtsvm = _item as StructureSetVM;db_id = rtsvm.DbID; patient_id = rtsvm.PatientID;              if (patient_id.HasValue)  { type = rtsvm.NodeType; }      break;
          case "SeriesVM"     : var svm   = _item as SeriesVM;     db_id = svm.DbID; patient_id = svm.PatientID;                  if (patient_id.HasValue)  { type = svm.NodeType; }        break;
          case "AllDataVM"    : var advm  = _item as AllDataVM;    db_id = advm.DbID; patient_id = advm.PatientID;                if (patient_id.HasValue)  { type = advm.NodeType; }       break;
          default: break;
        }
        // create the model item
        if (type != default(NodeType))
        {
          // A non-default type is reached only when patient_id has a value, so a default NodeType
          // here means the item could not be resolved and null is returned. For PatientVM, db_id
          // and patient_id are both its own DbID.
          sel_item = new SelectionItem(db_id.Value, type, patient_id.Value);
        }
      }
      return sel_item;

    }
  }



  /// <summary>
  /// Command for showing a splash screen
  /// </summary>
  public class ShowSplashScreenCommand : ICommand
  {
    private App mTheApp;

    public ShowSplashScreenCommand()
    {
      // Construction fails outside the App.
      mTheApp = Application.Current as App;
      if (mTheApp == null)
        throw new Exception();
    }
    public bool CanExecute(object parameter)
    {
      return true;
    }

    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    public void Execute(object parameter)
    {
      // A parameter that is not an int is passed as null.
      mTheApp.ShowSplashScreen(parameter as int?);
    }
  }

  public class SwitchDoNotShowDbProblemWndCommand : ICommand
  {
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      var app = Application.Current as App;
      if (app == null)
        return;
      var dataFramework = app?.DataFramework;
      var setupBL = dataFramework?.SetupBL;
      if (setupBL != null)
      {
        var val = setupBL.GetDoNotShowDbProblemWindow();
        // Flips the persisted flag; the database refresh command sets it back to false.
        setupBL.SetDoNotShowDbProblemWindow(!val);
      }

    }
  }
}
