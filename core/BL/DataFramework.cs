using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BLCommon;
using DataModelAbstraction;
using DM;
using Log;
using NewBL;

namespace BL
{
  /// <summary>
  /// Owns the settings, the store of the patients found, and the scan of the watched folders
  /// that fills it.
  /// </summary>
  public class DataFramework : IDataFramework
  {
    #region Members

    private readonly DatabaseBL mStore = new DatabaseBL();
    private string mDatabaseFolder;
    private bool mDatabaseUsed;
    private bool mEmptyOnUse;
    private bool mUnableToUseDatabase;
    private bool mIsStopping;
    private bool mIsResetting;
    private CancellationTokenSource mCancellation;
    private Task mPopulation = Task.CompletedTask;

    #endregion

    #region Constructor

    public DataFramework(ISetup _setup, IEnumerable<string> _predefined_folders, IIsolineSetupDM _isoline_setup)
    {
      Setup = _setup;
      SetupBL = new SetupBL(_setup);
      if (_predefined_folders != null && _predefined_folders.Any())
      {
        SetupBL.SetPredefinedFoldersToWatch(_predefined_folders);
      }

      IsolineSetupDM = _isoline_setup ?? new IsolineSetupDM();
      FoldersBL = new FoldersBL(_setup, SetupBL, mStore);
    }

    #endregion

    #region Properties

    public ISetup Setup { get; }

    public SetupBL SetupBL { get; }

    ISetupBL IDataFramework.SetupBL
    {
      get { return SetupBL; }
    }

    public DataModel DataModel { get; } = new DataModel();

    public LoadingInformations LoadingInformations { get; } = new LoadingInformations();

    public IIsolineSetupDM IsolineSetupDM { get; }

    public IIsolineSetupDMFactory IsolineSetupDMFactory
    {
      get { return IsolineSetupDM as IIsolineSetupDMFactory; }
    }

    public IAction LoadingAction { get; set; }

    public IAction UpdateAction { get; set; }

    public IAction AdditionalDataPopulatorAction { get; set; }

    public IAction InitializingAction { get; set; }

    public bool InitializeInProgress { get; set; } = true;

    /// <summary>
    /// The store serves the patients, plans and series under each of their names.
    /// </summary>
    public INewBL_Patient PatientBL
    {
      get { return mStore; }
    }

    public DatabaseBL PatientDBL
    {
      get { return mStore; }
    }

    public INewBL_Plan PlanBL
    {
      get { return mStore; }
    }

    public IPlanDBL PlanDBL { get; } = new PlanDBL();

    public INewBL_Series SeriesBL
    {
      get { return mStore; }
    }

    public DatabaseBL SeriesDBL
    {
      get { return mStore; }
    }

    public DatabaseBL NodeBL
    {
      get { return mStore; }
    }

    public DatabaseBL DatedBL
    {
      get { return mStore; }
    }

    public DatabaseBL BLClassFactory
    {
      get { return mStore; }
    }

    public INewBL_ObjectQueries ObjectQueries
    {
      get { return mStore; }
    }

    public IExportDBL ExportDBL
    {
      get { return mStore; }
    }

    public INewBL_Export ExportBL { get; } = new ExportBL();

    public IFoldersBL FoldersBL { get; }

    public LicenseBL LicenseBL { get; } = new LicenseBL();

    public SetupDM SetupDM { get; } = new SetupDM();

    /// <summary>
    /// The store when it is a database, null when the program runs without one.
    /// </summary>
    public DatabaseBL DatabaseBL
    {
      get { return mDatabaseUsed ? mStore : null; }
    }

    public IDataModelAbstraction GetDataModelAbstraction()
    {
      return mStore;
    }

    public bool UnableToUseDatabase
    {
      get { return mUnableToUseDatabase; }
      private set { SetField(ref mUnableToUseDatabase, value); }
    }

    public bool IsStopping
    {
      get { return mIsStopping; }
      private set { SetField(ref mIsStopping, value); }
    }

    public bool IsResetting
    {
      get { return mIsResetting; }
      private set { SetField(ref mIsResetting, value); }
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised when a scan of the watched folders has gone through all of them.
    /// </summary>
    public event EventHandler<EventArgs> ConfiguredSourceParsingFinished;

    #endregion

    #region Database

    /// <summary>
    /// Opens, creating it when missing, the database file in the folder, or the database of the
    /// connection string the setup holds. Throws when it cannot be opened.
    /// </summary>
    public bool UseDatabase(string _folder)
    {
      mDatabaseFolder = _folder;
      if (!SetupBL.DbConnectionStringDefined())
      {
        Directory.CreateDirectory(_folder);
      }

      mStore.Open(SetupBL.DbConnectionStringDefined() ? Setup.GetDbConnectionString() : "Data Source=" + GetFullDatabasePath(), mEmptyOnUse);
      mDatabaseUsed = true;
      mEmptyOnUse = false;

      return true;
    }

    public string GetFullDatabasePath()
    {
      if (SetupBL.DbConnectionStringDefined())
      {
        return Setup.GetDbConnectionString();
      }

      return Path.Combine(mDatabaseFolder ?? string.Empty, Setup.GetDbName() + ".sqlite");
    }

    /// <summary>
    /// Drops what the store holds, and what the database holds when the next UseDatabase opens
    /// it, so that it starts empty.
    /// </summary>
    public void ResetDatabase()
    {
      IsResetting = true;
      try
      {
        mStore.Drop();
        mDatabaseUsed = false;
        mEmptyOnUse = true;
      }
      finally
      {
        IsResetting = false;
      }
    }

    /// <summary>
    /// A server goes on without a database: the store is kept in memory.
    /// </summary>
    public void DoNotUseDatabase()
    {
      RunWithoutDatabase();
    }

    /// <summary>
    /// A client goes on without the database its server fills.
    /// </summary>
    public void DoNotUseDatabaseClient()
    {
      RunWithoutDatabase();
    }

    private void RunWithoutDatabase()
    {
      mStore.Drop();
      mDatabaseUsed = false;
      SetupBL.DisableDatabase();
      UnableToUseDatabase = true;
    }

    #endregion

    #region Population

    public void InitializeFoldersSetup()
    {
      SetupBL.LoadFoldersToWatch();
    }

    /// <summary>
    /// Starts, in the background, the scan of the folders to watch into the store.
    /// </summary>
    public void PopulateDataModel()
    {
      var cancellation = new CancellationTokenSource();
      mCancellation = cancellation;
      List<string> folders = SetupBL.GetFoldersToWatch().PathList.ToList();
      mPopulation = Task.Run(() => Populate(folders, cancellation.Token));
    }

    public PatientProvider GetPatientProvider(IQueryable<string> _filter_words, PatientSortRule _sort_rule)
    {
      return new PatientProvider(mStore, _filter_words, _sort_rule);
    }

    /// <summary>
    /// Stops the running scan.
    /// </summary>
    public async Task PauseAsync()
    {
      IsStopping = true;
      mCancellation?.Cancel();
      try
      {
        await mPopulation;
      }
      finally
      {
        IsStopping = false;
      }
    }

    public Task Release()
    {
      return PauseAsync();
    }

    /// <summary>
    /// Prepares, in the background, the ROI contours of the opened structure set for the viewer.
    /// </summary>
    public Task PopulateAdditionalData(StructureSet _structure_set)
    {
      return _structure_set == null ? Task.CompletedTask : new RoiUpdater().UpdateAsync(_structure_set);
    }

    private void Populate(List<string> _folders, CancellationToken _token)
    {
      SetTaskInProgress(true);
      try
      {
        foreach (string file in _folders.Where(Directory.Exists).SelectMany(folder => Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)))
        {
          if (_token.IsCancellationRequested)
          {
            return;
          }

          ParseFile(file);
        }
      }
      finally
      {
        SetTaskInProgress(false);
      }

      ConfiguredSourceParsingFinished?.Invoke(this, EventArgs.Empty);
    }

    private void ParseFile(string _path)
    {
      try
      {
        DicomDataSet data_set = DicomDataSet.Read(_path);
        if (data_set != null)
        {
          mStore.Add(data_set, _path);
        }
      }
      catch (Exception ex)
      {
        LogManager.GetLogger().Warn(ex);
      }
    }

    private void SetTaskInProgress(bool _in_progress)
    {
      if (LoadingAction != null)
      {
        LoadingAction.TaskInProgress = _in_progress;
      }
    }

    #endregion

    private void SetField(ref bool _field, bool _value, [CallerMemberName] string _name = "")
    {
      if (_field != _value)
      {
        _field = _value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_name));
      }
    }
  }
}
