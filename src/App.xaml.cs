/*
 * Runs the desktop application's startup, single-instance check, database setup and view-model
 * lifetime. Main makes sure an event log source exists and then runs App. The constructor parses
 * the scan and uninstall arguments, may hand off to an already running instance, and builds the
 * first DataFramework. OnStartup then shows the main window and splash screen, checks the license,
 * opens or repairs the database, and starts populating data. RefreshDb and UpdateDomainDM share
 * one semaphore, so a database rebuild and a data-model refresh never overlap. RefreshDb rebuilds
 * the DataFramework and the gallery view model together, carrying the active information items
 * from the old view model into the new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Markup;
using BL;
using BLCommon;
using DM;
using Log;
using VM;
using VM.ViewerViewModel;
using Telvivel.Controls;
using Telvivel.ResourceDictionaries;
using Telvivel.ResourceDictionaries.About;
using VM_Tools;
using Telvivel.Commands;
using System.Linq;
using Usuals;

namespace Telvivel
{
    /// <summary>
    /// App.xaml interaction logic
    /// </summary>
    public partial class App : Application
    {

        #region External functions

        /// <summary>
        /// Native call used by FindAndFocusProcess to bring another running instance's main window
        /// to the front.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);



        #endregion

        #region Argument parameters

        /// <summary>
        /// Argument key whose values are folders to watch. A running instance started with it is
        /// never reused by FindAndFocusProcess.
        /// </summary>
        private const string Scan_Arg = "scan";
        /// <summary>
        /// Argument key whose presence alone switches on uninstall mode, whatever its values are.
        /// </summary>
        private const string Uninstall_Arg = "uninstall";

        #endregion

        #region Members

        private IToolTipProvider ToolTipProvider { get; } = new ToolTipInformationContainer();
        /// <summary>
        /// Holds the one open splash screen, or null. SplashScreen_Closed resets it to null, so the
        /// next DisplaySplashScreen call builds a fresh window.
        /// </summary>
        private ResourceDictionaries.SplashScreen mSplashScreen;

        /// <summary>
        /// Keeps the exact dispatched delegate that was subscribed. Each EventHandlerDispatched
        /// call makes a new delegate, so only this stored one can later be detached from the old
        /// framework.
        /// </summary>
        private EventHandler<EventArgs> mDataFramework_ConfiguredSourceParsingFinishedHandler;

        /// <summary>
        /// Stored for the same reason as the handler above, so CreateNewDataFramework can
        /// unsubscribe it from the framework it replaces.
        /// </summary>
        private PropertyChangedEventHandler mDataFrameworkPropertyChanged;

        /// <summary>
        /// Single-slot gate shared by UpdateDomainDM and RefreshDb. Both take it with a zero
        /// timeout, so a second request is dropped rather than queued.
        /// </summary>
        private Semaphore mResetSemaphore = new Semaphore(1, 1);

        #endregion

        #region Constructor

        /// <summary>
        /// Entry-point for the program.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // A failed source check counts as missing, which starts the elevated configuration
            // tool below.
            if (!EventSourceExists()) CreateEventSource();

            // Any exception escaping the application is logged as fatal and then rethrown, so the
            // process still ends with it.
            try
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger()?.Fatal(ex);
                throw;
            }
        }

        /// <summary>
        /// One tools manager per image view model, created lazily by GetToolsManager and dropped by
        /// ResetTools.
        /// </summary>
        private Dictionary<ImageView_VM, IToolsManager> mToolsManagers = new Dictionary<ImageView_VM, IToolsManager>();
        /// <summary>
        /// One tools view model per image view model, with the same lazy creation and removal as
        /// the managers above.
        /// </summary>
        private Dictionary<ImageView_VM, ITools_VM> mTools_VMs = new Dictionary<ImageView_VM, ITools_VM>();

        /// <summary>
        /// Runs before OnStartup. The argument parsing here sets UninstallMode and
        /// PredefinedFoldersToWatch, which the rest of startup reads.
        /// </summary>
        private App()
        {
            string msg = string.Format("RTmedes {0} launched", Globals.Version);
            Logger?.Info(msg);

            // Parses input arguments
            var args = System.Environment.GetCommandLineArgs();
            ParseInputArgs(args);
            // Only a plain launch, with no folders and no uninstall flag, may hand off to an
            // existing instance. Scan and uninstall launches always run on their own.
            if (!PredefinedFoldersToWatch.Any() && !UninstallMode)
            {
                // When another plain instance of the same user is found and brought forward, this
                // process kills itself before creating any framework.
                if (FindAndFocusProcess())
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            else
            {
                if (UninstallMode)
                {
                    Logger.Info("RTmedes runs in uninstall mode");
                }
                if (PredefinedFoldersToWatch.Any())
                {
                    Logger.Info("RTmedes runs with predefined folder");
                }
            }

            // Blocks until the first DataFramework exists, because OnStartup reads it straight
            // away.
            var task = CreateNewDataFramework();
            task.Wait();
        }

        /// <summary>
        /// Serializes construction of a new DataFramework on the thread pool inside
        /// CreateNewDataFramework.
        /// </summary>
        private object DataFrameworkLock = new object();

        /// <summary>
        /// Setter raises PropertyChanged only when the reference really changes. Setting the same
        /// instance again is silent.
        /// </summary>
        public DataFramework DataFramework
        {
            get { return mDataFramework; }
            private set
            {
                if (value != mDataFramework)
                {
                    mDataFramework = value;
                    NotifyPropertyChanged(nameof(DataFramework));
                }
            }
        }
        private DataFramework mDataFramework;

        /// <summary>
        /// The gallery view model now in use. It is replaced on every CreateAndUseNewViewModel call
        /// and raises PropertyChanged only on a real change.
        /// </summary>
        public GalleryViewModel GalleryViewModel
        {
            get { return mGalleryViewModel; }
            private set
            {
                if (value != mGalleryViewModel)
                {
                    mGalleryViewModel = value;
                    NotifyPropertyChanged(nameof(GalleryViewModel));
                }
            }
        }
        private GalleryViewModel mGalleryViewModel;

        #endregion

        #region Private static properties

        private static string EventLogSource
        {
            get { return "RTmedes"; }
        }

        #endregion

        #region Event source helper methods

        /// <summary>
        /// EventLog.SourceExists can throw when some logs cannot be read. Any exception is reported
        /// as false.
        /// </summary>
        private static bool EventSourceExists()
        {
            try
            {
                return EventLog.SourceExists(EventLogSource);
            }
            catch
            {
                return false;
            }
        }

        private ILogger Logger
        {
            get { return LogManager.GetLogger(); }
        }

        /// <summary>
        /// Starts the configuration executable elevated through the shell "runas" verb, passing the
        /// source name as its only argument. It waits at most 15 seconds. A start failure, such as
        /// a refused elevation prompt, is only logged as a warning and startup goes on.
        /// </summary>
        protected static void CreateEventSource()
        {
            var p = new Process();
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.WorkingDirectory = System.Environment.CurrentDirectory;
            p.StartInfo.FileName = "RTmedesConfiguration.exe";
            p.StartInfo.Arguments = EventLogSource;
            p.StartInfo.Verb = "runas";
            try
            {
                p.Start();
                p.WaitForExit(15000);
            }
            catch (Exception x)
            {
                LogManager.GetLogger().Warn(x);
            }

        }

        #endregion

        /// <summary>
        /// Logs the stop before the base handler runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Info("RTmedes stopped");
            base.OnExit(e);
        }

        /// <summary>
        /// OnStartup event handler.  All initializations are done here.
        /// </summary>
        /// <param name="e">Event args from the StartUp event</param>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Registers this install's uninstall parameters and context menu on every start,
            // before the mode is checked.
            base.OnStartup(e);

            ClickOnceHelper helper = new ClickOnceHelper(Globals.PublisherFolder, ProductName);
            helper.UpdateUninstallParameters();
            helper.UpdateContextMenu();

            // In uninstall mode no window is created. The helper uninstalls and the application
            // shuts down.
            if (UninstallMode)
            {
                helper.Uninstall();
                Current.Shutdown();
            }
            else
            {
                // Makes WPF format bound values such as dates and numbers in the user's current
                // culture instead of the default en-US.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(
                        XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

                this.MainWindow = new MainWindow();
                this.MainWindow.Title = this.TitleBar;

                // Passing null adds no carried-over information. The call does nothing if the
                // framework has no data model yet.
                CreateAndUseNewViewModel(null);
                GalleryViewModel gallery_vm = (this.MainWindow as MainWindow)?.GalleryViewControl.DataContext as GalleryViewModel;

                // Attaches the framework's update, loading and initializing actions to the new
                // gallery view model so their progress is shown.
                AddExistingActions(gallery_vm, DataFramework);

                // Adds a persistent notice only when folders came from the scan argument.
                if (DataFramework?.SetupBL?.IsPredefinedFolderToWatch() == true)
                {
                    IInformation watching_folder_info = CreateWatchingPredefinedFolderInfo();

                    gallery_vm.InformationContainer.AddPersistentInformation(watching_folder_info);
                }


                MainWindow.Show();

                ShowSplashScreenCommand c = new ShowSplashScreenCommand();
                c.Execute(5000);

                // The splash field is only set by DisplaySplashScreen, so focus applies only if
                // the command opened it through ShowSplashScreen.
                if (mSplashScreen != null) mSplashScreen.Focus();

                // An invalid license that the wizard does not fix has already called Shutdown, so
                // startup stops here.
                if (!ValidateLicense()) return;


                string message = "";

                // Opening the database runs on the thread pool so the UI stays responsive. The
                // exception text, if any, comes back through message.
                bool database_exists = await Task<bool>.Factory.StartNew(() =>
                {
                    return UseDatabaseSync(out message);
                });
                if (!database_exists)
                {
                    // A server tries to repair the database. A client shows its own notice,
                    // switches to client mode without a database, and skips the rest of startup.
                    if (DataFramework.SetupBL.GetIsServer())
                    {
                        // True means a rebuild was started by RefreshDbAndPopulate, which does its
                        // own folder setup and population. False means the database was switched
                        // off and startup goes on without it.
                        if (SolveDbProblem(message)) return;
                    }
                    else
                    {
                        NotifyDbProblemClient();
                        DataFramework.DoNotUseDatabaseClient();
                        return;
                    }
                }

                // Clients only set up folders. A server also syncs folder configurations, with
                // locking allowed.
                if (!DataFramework.SetupBL.GetIsServer())
                {
                    DataFramework.InitializeFoldersSetup();
                }
                else
                {
                    await SynchronizeConfigurationsAsync(true);
                }

                // Subscribed only after the database step. Warnings are marshalled to the UI
                // thread before LoadingInformations_WarningAdded runs.
                DataFramework.LoadingInformations.WarningAdded += EventTools.EventHandlerDispatched<EventTools.ValueEventArgs<ErorrWarning>>(LoadingInformations_WarningAdded);

                PopulatePatientsVirtualList();

                // Clients without predefined folders get no data model population at startup.
                if (DataFramework.SetupBL.GetIsServer() || DataFramework.SetupBL.IsPredefinedFolderToWatch())
                {
                    DataFramework.PopulateDataModel();
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the work synchronously on the UI thread, so this can be called
        /// from background threads. It does nothing if the main window is not a MainWindow.
        /// </summary>
        public void PopulatePatientsVirtualList()
        {
            this.Dispatcher.Invoke(() =>
            {
                GalleryViewControlClass galleryViewControl = (this.MainWindow as MainWindow)?.GalleryViewControl;
                if (galleryViewControl == null) return;
                galleryViewControl.InitializePatientsVirtualList();
            });

        }

        /// <summary>
        /// Builds a gallery view model from the current framework's services and installs it in the
        /// gallery control. Items in _active_information, such as those kept by ReleaseViewModel,
        /// are added back as normal information. Returns without change if the data model or main
        /// window is missing.
        /// </summary>
        public void CreateAndUseNewViewModel(List<object> _active_information)
        {
            if (DataFramework.DataModel == null || MainWindow == null) return;

            GalleryViewModel gallery_vm = new GalleryViewModel(DataFramework.SetupBL, DataFramework.DataModel, 
                DataFramework.BLClassFactory,
                DataFramework.PatientDBL, DataFramework.DatedBL,
                DataFramework.PlanDBL, DataFramework.SeriesDBL, DataFramework.NodeBL);


            // The handler is stored so CreateNewDataFramework can detach it from this framework
            // once the framework is replaced.
            this.mDataFramework_ConfiguredSourceParsingFinishedHandler = EventTools.EventHandlerDispatched<EventArgs>(DataFramework_ConfiguredSourceParsingFinished);
            DataFramework.ConfiguredSourceParsingFinished += this.mDataFramework_ConfiguredSourceParsingFinishedHandler;

            if (_active_information != null)
            {
                foreach (object obj in _active_information)
                {
                    gallery_vm.InformationContainer.AddInformation(obj);
                }
            }

            (MainWindow as MainWindow)?.GalleryViewControl.UseViewModel(gallery_vm);
            GalleryViewModel = gallery_vm;
        }

        /// <summary>
        /// Runs on the UI thread through the dispatched wrapper. It refreshes the open patient
        /// before rebuilding the patient list.
        /// </summary>
        private void DataFramework_ConfiguredSourceParsingFinished(object sender, EventArgs e)
        {
            GalleryViewModel?.ForceCurrentPatientRefresh();
            PopulatePatientsVirtualList();
        }

        public ImageView_VM CreateUninitializedImageViewerViewModel()
        {
            return new ImageView_VM();
        }

        /// <summary>
        /// A plan takes precedence: when _plan is given, _series is ignored. Tools are created
        /// before the plan or series is assigned, and Reset runs after it. In the log line the
        /// modality and series number are joined with no separator, so modality CT with series 3
        /// reads "Series: CT3".
        /// </summary>
        public ImageView_VM CreateNewImageViewerViewModel(IPlan _plan, ISeries _series, ICurrentPatientProvider _current_patient_provider)
        {
            IROIs_VM_BL rois_BL = new ROIs_VM_BL();
            IUnitsConverter_VM units_VM = new UnitsConverter_VM();

            ImageView_VM res = new ImageView_VM(DataFramework, rois_BL, units_VM, _current_patient_provider);
            CreateTools(res);


            if (_plan != null)
            {
                res.Plan = _plan;
            }
            else
            { 
                res.CurrentSeries = _series;
            }
            string message = _plan != null ? string.Format(
                    "User action: Open Patient: {0}, ID: {1}, Series: {2}{3}, Plan: {4}",
                    res.CurrentPatientDICOMName, res.CurrentPatient?.ID, res.CurrentSeries?.Modality, res.CurrentSeries?.SeriesNumber, res.Plan?.Name) :
                    string.Format(
                    "User action: Open Patient: {0}, ID: {1}, Series: {2}{3}",
                    res.CurrentPatientDICOMName, res.CurrentPatient?.ID, res.CurrentSeries?.Modality, res.CurrentSeries?.SeriesNumber);
            res.Reset();
            LogManager.GetLogger()?.Info(message);

            return res;
        }

        /// <summary>
        /// Returns null for a null view model. Otherwise it returns the cached manager or creates,
        /// stores and returns a new one, so repeated calls give the same instance.
        /// </summary>
        public IToolsManager GetToolsManager(ImageView_VM _view_model)
        {
            if (_view_model == null)
                return null;

            IToolsManager res = null;
            if (!mToolsManagers.TryGetValue(_view_model, out res))
            {
                res = new ToolsManager();
                mToolsManagers.Add(_view_model, res);
            }

            return res;

        }

        /// <summary>
        /// Same lazy per-view caching as GetToolsManager, for the tools view model.
        /// </summary>
        public ITools_VM GetTools_VM(ImageView_VM _view_model)
        {
            if (_view_model == null)
                return null;

            ITools_VM res = null;
            if (!mTools_VMs.TryGetValue(_view_model, out res))
            {
                res = new Tools_VM();
                mTools_VMs.Add(_view_model, res);
            }

            return res;

        }

        /// <summary>
        /// Clears the tools and forgets both entries. For a view with no entries, the getters
        /// create empty ones that are removed again at once, so both dictionaries end unchanged.
        /// </summary>
        public void ResetTools(ImageView_VM _imageview)
        {
            GetToolsManager(_imageview)?.ClearAllTools();
            mToolsManagers.Remove(_imageview);

            GetTools_VM(_imageview)?.ClearTools();
            mTools_VMs.Remove(_imageview);
        }

        /// <summary>
        /// Skipped entirely when RefreshDb or another update holds the semaphore. The list is
        /// rebuilt before the data model is populated.
        /// </summary>
        public void UpdateDomainDM()
        {
            if (!mResetSemaphore.WaitOne(0)) return;

            PopulatePatientsVirtualList();
            DataFramework.PopulateDataModel();
            mResetSemaphore.Release();
        }

        /// <summary>
        /// Clears the loading and initializing in-progress flags so the old actions are not left
        /// marked as running. The gallery control then fills the list with the information items to
        /// carry into the next view model.
        /// </summary>
        public List<Object> ReleaseViewModel()
        {
            if (DataFramework.InitializingAction.TaskInProgress)
            {
                DataFramework.InitializingAction.TaskInProgress = false;
            }
            if (DataFramework.LoadingAction.TaskInProgress)
            {
                DataFramework.LoadingAction.TaskInProgress = false;
            }

            List<object> active_information = new List<object>();
            (MainWindow as MainWindow)?.GalleryViewControl.ReleaseViewModel(ref active_information);
            return active_information;
        }

        /// <summary>
        /// Refused, with only a warning logged, when the connection string comes from user
        /// settings. Otherwise a server rebuilds the database, both roles re-read folder setup and
        /// sync configurations without locking, and a server repopulates the data model.
        /// </summary>
        public async Task RefreshDbAndPopulate()
        {
            if (DataFramework.SetupBL.DbConnectionStringDefined())
            {
                string message = "Database cannot be regenerated when user-provided connection string is used (via regstry settings). To regenerate the database, remove the database manually (e.g. using SQL Server Management Studio) and then manually create a new, empty one. RTmedes will re-create the database structure when starting.";

                this.Logger?.Warn(message);

                return;
            }

            if (DataFramework.SetupBL.GetIsServer())
                await RefreshDb();

            DataFramework.InitializeFoldersSetup();

            await SynchronizeConfigurationsAsync(false);

            if (DataFramework.SetupBL.GetIsServer())
                DataFramework.PopulateDataModel();
        }

        /// <summary>
        /// Retries the whole rebuild for as long as the user picks retry in the problem dialog.
        /// Each pass releases the old framework and view model, builds new ones, restores the
        /// predefined folders, and then resets the database. The semaphore is released only after
        /// the loop ends.
        /// </summary>
        private async Task RefreshDb()
        {
            if (!mResetSemaphore.WaitOne(0)) return;

            bool refresh_not_completed = true;
            while (refresh_not_completed)
            {
                refresh_not_completed = false;

                IEnumerable<string> folders = null;
                // The folder list is read before release because the new framework is built from
                // the command-line list, not from the old setup.
                if (DataFramework.SetupBL.IsPredefinedFolderToWatch())
                {
                    folders = DataFramework.SetupBL.GetFoldersToWatch().PathList;
                }

                await DataFramework.Release();

                List<Object> active_information = ReleaseViewModel();
                await CreateNewDataFramework();
                // The warning subscription is made again because it belonged to the released
                // framework.
                DataFramework.LoadingInformations.WarningAdded += EventTools.EventHandlerDispatched<EventTools.ValueEventArgs<ErorrWarning>>(LoadingInformations_WarningAdded);

                if (folders != null)
                {
                    DataFramework.SetupBL.SetPredefinedFoldersToWatch(folders);
                }

                UseNewViewModel(active_information);

                try
                {
                    await ResetDatabase(Globals.PublisherFolder);
                }
                catch (Exception ex)
                {
                    Logger?.Error(ex);
                    // With the do-not-show setting on, the loop ends without asking and without
                    // calling DoNotUseDatabase.
                    if (!DataFramework.SetupBL.GetDoNotShowDbProblemWindow())
                    {
                        if (ShowDatabaseProblemWnd(ex.ToString()))
                        {
                            refresh_not_completed = true;
                        }
                        else
                        {
                            DataFramework.DoNotUseDatabase();
                        }
                    }
                }

            }

            mResetSemaphore.Release();

        }

        /// <summary>
        /// True means startup may go on: the database opened, or it is not needed because folders
        /// are predefined or the database is disabled. False means it failed. On an exception the
        /// message holds the exception text. On a plain false result the message stays null.
        /// </summary>
        private bool UseDatabaseSync(out string _exception_message)
        {
            _exception_message = null;

            if (!(bool)DataFramework.SetupBL?.IsPredefinedFolderToWatch() && !(bool)DataFramework.SetupBL?.IsDatabaseDisabled())
            {
                try
                {
                    return DataFramework.UseDatabase(Globals.PublisherFolder);
                }
                catch (Exception ex)
                {

                    Logger?.Warn(ex);
                    _exception_message = ex.ToString();

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null message returns false without showing anything. Otherwise the caller's thread
        /// blocks on Wait until the modal dialog closes. Only an explicit true dialog result
        /// counts, so closing the window counts as false.
        /// </summary>
        private bool ShowDatabaseProblemWnd(string _message)
        {
            if (_message == null) return false;

            DatabaseConnectionProblem_VM vm = new DatabaseConnectionProblem_VM();
            vm.DatabasePath = DataFramework.GetFullDatabasePath();
            vm.Message = _message;
            vm.DoNotShowAgain = DataFramework.SetupBL.GetDoNotShowDbProblemWindow();
            
            Window dlg = null;
            bool? dlg_result = false;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                dlg = new DatabaseProblemWnd();
                dlg.CenterInWindow(MainWindow);
                dlg.Owner = MainWindow;
                dlg.DataContext = vm;
                dlg.ShowDialog();
                dlg_result = dlg.DialogResult;
            })).Wait();

            return dlg_result.HasValue && dlg_result.Value;
        }

        /// <summary>
        /// Same blocking modal pattern as ShowDatabaseProblemWnd, for the client-side dialog, which
        /// has no view model.
        /// </summary>
        private bool ShowDatabaseProblemClientWnd()
        {

            Window dlg = null;
            bool? dlg_result = false;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                dlg = new DatabaseProblemClientWnd();
                dlg.CenterInWindow(MainWindow);
                dlg.Owner = MainWindow;
                dlg.ShowDialog();
                dlg_result = dlg.DialogResult;
            })).Wait();

            return dlg_result.HasValue && dlg_result.Value;
        }

        /// <summary>
        /// Builds the replacement framework on the thread pool under DataFrameworkLock, carrying
        /// over the old framework's isoline setup, and creates its actions before it is used. After
        /// that, handlers are moved from the old instance to the new one, so the old one no longer
        /// drives UI updates.
        /// </summary>
        private async Task CreateNewDataFramework()
        {
            DataFramework old_data_framework = DataFramework;

            await Task.Factory.StartNew(() =>
            {
                lock (DataFrameworkLock)
                {
                    DataFramework = new DataFramework(new RegistrySetup("1.0"), 
                        PredefinedFoldersToWatch, old_data_framework?.IsolineSetupDM);

                    CreateActions(DataFramework);
                }
            });

            if (old_data_framework != null)
            {
                old_data_framework.PropertyChanged -= mDataFrameworkPropertyChanged;

                if(this.mDataFramework_ConfiguredSourceParsingFinishedHandler != null)
                {
                    old_data_framework.ConfiguredSourceParsingFinished -= this.mDataFramework_ConfiguredSourceParsingFinishedHandler;
                    this.mDataFramework_ConfiguredSourceParsingFinishedHandler = null;
                }

            }



            if (DataFramework != null)
            {
                // Reset here, after construction, so the new framework does not start marked as
                // initializing.
                DataFramework.InitializeInProgress = false;

                mDataFrameworkPropertyChanged = EventTools.PropertyChangedEventHandlerDispatched(DataFramework_PropertyChanged);
                DataFramework.PropertyChanged += mDataFrameworkPropertyChanged;
            }
        }

        /// <summary>
        /// Gives the framework three loading-style actions (loading, update, additional data
        /// population) and one initializing action. AddExistingActions later shows three of them in
        /// the gallery.
        /// </summary>
        private void CreateActions(DataFramework _data_framework)
        {
            IAction loading_action = InformationContainer.CreateLoadingAction();
            _data_framework.LoadingAction = loading_action;

            IAction update_action = InformationContainer.CreateLoadingAction();
            _data_framework.UpdateAction = update_action;

            IAction additional_data_populator_action = InformationContainer.CreateLoadingAction();
            _data_framework.AdditionalDataPopulatorAction = additional_data_populator_action;

            IAction initializing_action = InformationContainer.CreateInitializingAction();
            _data_framework.InitializingAction = initializing_action;
        }

        /// <summary>
        /// Used after a framework rebuild: creates the gallery view model and then attaches the new
        /// framework's actions to it.
        /// </summary>
        public void UseNewViewModel(List<object> _active_information)
        {
            CreateAndUseNewViewModel(_active_information);
            AddExistingActions((MainWindow as MainWindow)?.GalleryViewControl?.DataContext as GalleryViewModel, DataFramework);
        }

        public void ShowSplashScreen(int? _time)
        {
            DisplaySplashScreen(this.MainWindow, _time);
        }

        public string ProductName
        {
            get { return Globals.ProductName; }
        }

        /// <summary>
        /// Logs the license summary on every check, whatever the result.
        /// </summary>
        public bool IsLicenseValid()
        {
            bool is_valid = DataFramework.LicenseBL.IsLicenseValid(DataFramework.SetupDM);
            string log = DataFramework.LicenseBL.GetLicenseLogString(DataFramework.SetupDM);
            Logger?.Info(log);
            return is_valid;
        }

        /// <summary>
        /// The wizard is modal, so ValidateLicense checks the license again only after it closes.
        /// </summary>
        public void AcquireLicense()
        {
            ILicenseWizard_VM viewModel = new LicenseWizard_VM(DataFramework.SetupDM, DataFramework.LicenseBL);
            LicenseWizardWnd licenseWizard = new LicenseWizardWnd { Owner = MainWindow };
            licenseWizard.CenterInWindow(this.MainWindow);
            licenseWizard.Owner = MainWindow;
            licenseWizard.DataContext = viewModel;
            licenseWizard.ShowDialog();
        }

        /// <summary>
        /// The guide path is taken from the executing assembly's folder. Opening it goes through
        /// the shell's default handler. Any failure, such as a missing file or no registered
        /// viewer, is only logged.
        /// </summary>
        public void OpenUserManual()
        {
            const string sRelativeFolderAndFile = @"\Documents\RTmedes 1.4 User Guide (EN).pdf";
            string sFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + sRelativeFolderAndFile;
            try
            {
                Process.Start(sFullPath);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }

        }

        /// <summary>
        /// Update and initializing actions are added as persistent information, and the loading
        /// action as normal information. Missing actions and a null view model or framework are
        /// skipped.
        /// </summary>
        public static void AddExistingActions(IViewModel _view_model, DataFramework _data_framework)
        {
            if (_view_model == null || _data_framework == null) return;

            if (_data_framework.UpdateAction != null)
            {
                _view_model.InformationContainer.AddPersistentInformation(_data_framework.UpdateAction);
            }
            if (_data_framework.LoadingAction != null)
            {
                _view_model.InformationContainer.AddInformation(_data_framework.LoadingAction);
            }
            if (_data_framework.InitializingAction != null)
            {
                _view_model.InformationContainer.AddPersistentInformation(_data_framework.InitializingAction);
            }
        }

        /// <summary>
        /// Store input parameters of application
        /// </summary>
        /// <param name="_params">input application parameters</param>
        private void ParseInputArgs(string[] _params)
        {
            // Sets nothing when an empty array is passed, which leaves both properties at their
            // defaults.
            if (_params != null && _params.Length == 0) return;

            var argv = new Arguments(_params);
            // Each value given for the scan key is normalized by FoldersBL.FormatFolderPath before
            // it is stored.
            PredefinedFoldersToWatch = argv[Scan_Arg].Select(path => FoldersBL.FormatFolderPath(path)).ToList();
            UninstallMode = argv[Uninstall_Arg].Count() != 0;
        }

        /// <summary>
        /// Returns null when the format resource is missing, when no folder setup is available, or
        /// when there are no folders. With two or more folders the caption is the multiple-folders
        /// resource. With exactly one it is that folder's path, inserted into the format string.
        /// </summary>
        private IInformation CreateWatchingPredefinedFolderInfo()
        {
            IInformation res = new Information();
            res.Type = InformationType.PERSISTENT;

            object info_text = TryFindResource("IT_FOLDER_BROWSING");
            string info_format = info_text as string;
            if (info_format == null) return null;

            string folders_caption =
            DataFramework?.SetupBL?.GetFoldersToWatch() is IFolders folders ?

            (folders.Count > 1 ?
            TryFindResource("IT_MULTIPLE_FOLDERS") as string :
            (folders.Count == 1 ? folders.Folders?.First().Path : null))

            : null;

            if (folders_caption == null) return null;

            res.Text = string.Format(info_format, folders_caption);
            return res;
        }


        private bool UninstallMode { get; set; }
        private List<string> PredefinedFoldersToWatch { get; set; }

        private string TitleBar
        {
            get { return Globals.ProductName; }
        }

        /// <summary>
        /// Pages are shown in list order, with the application page first.
        /// </summary>
        private IList<object> GetSplashcreenPages()
        {
            return new List<object>
            {
                 new AppPage()
                ,new QG_Settings()
                ,new QG_Search()
                ,new QG_SelectionInfo()
                ,new QG_OpenExport()
                ,new QG_ImageView()
            };
        }

        /// <summary>
        /// Runs on the UI thread through the dispatched wrapper. The warning is dropped if no
        /// gallery view model is attached.
        /// </summary>
        private void LoadingInformations_WarningAdded(object sender, EventTools.ValueEventArgs<ErorrWarning> e)
        {
            GalleryViewModel vm = GetGalleryViewModel();
            ErrorWarning_VM message = ConvertErrorWarning(e.Value);
            if (vm == null) return;
            vm.DisplayDatabaseError(message);
        }

        private GalleryViewModel GetGalleryViewModel()
        {
            return (MainWindow as MainWindow)?.GalleryViewControl.DataContext as GalleryViewModel;
        }

        /// <summary>
        /// Only SERVERLESS has its own view value. Every other warning becomes UNKNOWN.
        /// </summary>
        private ErrorWarning_VM ConvertErrorWarning(ErorrWarning _warning)
        {
            switch (_warning)
            {
                case ErorrWarning.SERVERLESS: return ErrorWarning_VM.SERVERLESS;
                default: return ErrorWarning_VM.UNKNOWN;
            }
        }

        /// <summary>
        /// The first call builds, owns, centers and shows the splash window. Later calls while it
        /// is open only re-center it, focus it and restart its timeout.
        /// </summary>
        private void DisplaySplashScreen(Window _window, int? _time)
        {
            if (Dispatcher == null) return;

            if (mSplashScreen == null)
            {
                SplashScreen_VM viewModel = new SplashScreen_VM(DataFramework.SetupDM);
                viewModel.AssemblyVersion = Globals.Version;
                viewModel.Title = Globals.ProductName;
                IList<object> splashcreenPages = GetSplashcreenPages();
                viewModel.ApplyPages(splashcreenPages);
                mSplashScreen = new ResourceDictionaries.SplashScreen(_time);
                mSplashScreen.Closed += SplashScreen_Closed;
                mSplashScreen.CenterInWindow(_window);
                mSplashScreen.Owner = _window;
                mSplashScreen.DataContext = viewModel;
                mSplashScreen.Show();
            }
            else
            {
                // Locks the same instance that SplashScreen_Closed locks while it clears the
                // field.
                lock (mSplashScreen)
                {
                    mSplashScreen.CenterInWindow(_window);
                    mSplashScreen.Focus();
                    mSplashScreen.ResetTimeout();
                }
            }

        }

        /// <summary>
        /// Reset
        /// </summary>
        private void SplashScreen_Closed(object sender, EventArgs e)
        {
            // Detaches and clears the field so the closed window is not reused and can be
            // collected.
            lock (mSplashScreen)
            {
                mSplashScreen.Closed -= SplashScreen_Closed;
                mSplashScreen = null;
            }
        }

        /// <summary>
        /// Gives the user one chance through the wizard. If the license is still invalid, the
        /// application shuts down and false is returned.
        /// </summary>
        private bool ValidateLicense()
        {
            if (!IsLicenseValid())
            {
                AcquireLicense();
                if (!IsLicenseValid())
                {
                    Shutdown();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets and then reopens the database on the thread pool. Failures come back to RefreshDb
        /// through the awaited task, which does the retry handling. The true result is returned
        /// only when no exception occurred.
        /// </summary>
        private async Task<bool> ResetDatabase(string db_dir)
        {
            await Task.Factory.StartNew(() =>
            {
                this.DataFramework.ResetDatabase();

                try
                {
                    this.DataFramework.UseDatabase(db_dir);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });


            return true;
        }

        private void DataFramework_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Events from frameworks that have already been replaced are ignored by comparing the
            // sender with the current instance.
            if (sender == DataFramework)
            {
                switch (e.PropertyName)
                {
                    case nameof(BL.DataFramework.UnableToUseDatabase):
                        if (DataFramework.UnableToUseDatabase)
                        {
                            ((MainWindow as MainWindow)?.GalleryViewControl.DataContext as GalleryViewModel)?.DisplayNoDatabase();
                        }
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Try to solve the db problem
        /// </summary>
        /// <returns><c>true</c> if the problem was solved.</returns>
        private bool SolveDbProblem(string _message)
        {
            // A null message means the database failed without an exception. No dialog is shown,
            // the database is not disabled, and startup goes on.
            if (_message == null) return false;


            if (!DataFramework.SetupBL.GetDoNotShowDbProblemWindow() && ShowDatabaseProblemWnd(_message))
            {
                // Not awaited: the rebuild goes on in the background while true makes OnStartup
                // return at once.
                RefreshDbAndPopulate();
                return true;
            }

            DataFramework.DoNotUseDatabase();
            return false;
        }

        /// <summary>
        /// Shows the client dialog, ignores its result, and then shows the serverless warning in
        /// the gallery if one is attached.
        /// </summary>
        private void NotifyDbProblemClient()
        {
            ShowDatabaseProblemClientWnd();
            ErrorWarning_VM message = ConvertErrorWarning(ErorrWarning.SERVERLESS);
            GalleryViewModel vm = GetGalleryViewModel();
            if (vm == null) return;
            vm.DisplayDatabaseError(message);
        }

        /// <summary>
        /// Runs the synchronization on the thread pool. RefreshDbAndPopulate passes false, while
        /// server startup passes true.
        /// </summary>
        private Task SynchronizeConfigurationsAsync(bool _can_be_locked)
        {
            return Task.Factory.StartNew(() =>
            {
                SynchronizeConfigurations(_can_be_locked);
            });
        }

        /// <summary>
        /// A server synchronizes folder configurations, passing on the lock flag. A client only
        /// updates its own configuration. Nothing happens when no folders service is available.
        /// </summary>
        private void SynchronizeConfigurations(bool _can_be_locked)
        {
            IFoldersBL folders_BL = DataFramework?.FoldersBL;
            if (DataFramework.SetupBL.GetIsServer())
            {
                if (folders_BL != null)
                {
                    folders_BL.SynchronizeConfigurations(_can_be_locked);
                }
            }
            else
            {
                if (folders_BL != null)
                {
                    folders_BL.UpdateClientConfiguration();
                }
            }
        }

        #region INotifyPropertyChanged methods

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Member functions

        /// <summary>
        /// Reads the target's command line through a WMI Win32_Process query. Each result is
        /// followed by a space, so the string ends with one.
        /// </summary>
        private string GetProcessCommandLineArgs(System.Diagnostics.Process process)
        {
            var sb = new System.Text.StringBuilder();
            using (
                var searcher = new ManagementObjectSearcher(
                    "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                foreach (ManagementObject @object in searcher.Get())
                {
                    sb.Append(@object["CommandLine"]);
                    sb.Append(" ");
                }

            return sb.ToString();
        }

        /// <summary>
        /// Searches for the already running process with the same path to executable an focus on it.
        /// </summary>
        /// <returns>True if the process was found.</returns>
        private bool FindAndFocusProcess()
        {
            // Candidates are processes with the same executable name. The user and domain owner
            // checks below narrow them to this user's instances.
            var thisprocessname = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

            Process[] processes = System.Diagnostics.Process.GetProcessesByName(thisprocessname);
            Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            string domain, user;
            GetProcessInfoByPID(currentProcess.Id, out user, out domain);
            foreach (Process process in processes)
            {
                string domain_2, user_2;
                GetProcessInfoByPID(process.Id, out user_2, out domain_2);
                if (currentProcess.Id != process.Id
                     && domain == domain_2
                     && user == user_2)
                {
                    // Only instances without scan or uninstall arguments are brought forward. The
                    // first match returns true even if it has no main window, which still makes
                    // the constructor end this process.
                    process.StartInfo.LoadUserProfile = true;

                    var argv = new Arguments(GetProcessCommandLineArgs(process));
                    if (argv[Scan_Arg].Any() || argv[Uninstall_Arg].Any()) continue;
                    IntPtr hWnd = process.MainWindowHandle;
                    if (hWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(hWnd);
                        ShowWindow(hWnd, 5);
                    }
                    return true;
                }
            }

            return false;
        }

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The tooltip and highlight tools are permanent with priority 0. Live dose and
        /// window/level become selectable tools. ToolTipProvider is shared by every image view, and
        /// the working area shows one at a time, so each call replaces the previous view's tooltip
        /// info.
        /// </summary>
        private void CreateTools(ImageView_VM _imageview)
        {
            // Permanent tools are paired with priority 0 and passed to the tools manager. The
            // selectable tools go to the tools view model, whose entries are then copied into the
            // view's tool list.
            var list = new List<Tuple<int, ITool>>();
            string dose_labels_tooltip_format = TryFindResource("DOSE_VALUE_TOOLTIP_FORMAT") as string;
            ITool live_dose_tool = new LiveDoseTool(DataFramework?.IsolineSetupDM.LiveIsoline,
                _imageview?.CoordinateSystemServices, _imageview?.DoseServices, _imageview?.UnitsConverter, 
                dose_labels_tooltip_format);
            ToolTipProvider.TooltipInfoList.Clear();
            ToolTipProvider.AddTooltipInfo(live_dose_tool as ITooltipInfo);
            ITool highlight_tool = new HighlightTool(_imageview.ElementManager, _imageview?.CoordinateSystemServices);
            ToolTipProvider.AddTooltipInfo(highlight_tool as ITooltipInfo);
            ITool window_level_tool = new WLTool(_imageview);
            ITool tool_tip = new ToolTipTool(_imageview?.ToolTip, ToolTipProvider);
            list.Add(new Tuple<int, ITool>(0, tool_tip));
            list.Add(new Tuple<int, ITool>(0, highlight_tool));
            _imageview?.ToolTip.SetInformationToDisplay(ToolTipProvider.TooltipInfoList);
            var toolsManager = GetToolsManager(_imageview);
            var tools_VM = GetTools_VM(_imageview);
            toolsManager.SetPermanentTools(list);
            IList<ITool> tools = new List<ITool> 
            { 
                live_dose_tool,
                window_level_tool
            };
            tools_VM.AddTools(tools, toolsManager);
            foreach (var item in tools_VM.Tool_VMList)
            {
                _imageview.Tool_VMList.Add(item);
            }
        }

        /// <summary>
        /// Fills user and domain from the WMI GetOwner output array, at positions 0 and 1, with
        /// nulls turned into empty strings, and returns the owner SID from GetOwnerSid. When no
        /// process matches or WMI throws, the result is empty strings and an empty SID.
        /// </summary>
        private static string GetProcessInfoByPID(int _process_id, out string _user, out string _domain)
        {
            _user = string.Empty;
            _domain = string.Empty;
            string sid = string.Empty;

            try
            {
                var query = new ManagementObjectSearcher(
                    new ObjectQuery("Select * from Win32_Process Where ProcessID = '" + _process_id + "'"));

                if (query.Get().Count == 0) return sid;
                foreach (ManagementObject mo in query.Get())
                {
                    string[] owner = new string[2];
                    mo.InvokeMethod("GetOwner", owner);
                    _user = owner[0]; if (_user == null) _user = string.Empty;
                    _domain = owner[1]; if (_domain == null) _domain = string.Empty;

                    string[] owner_sid = new string[1];
                    mo.InvokeMethod("GetOwnerSid", owner_sid);
                    sid = owner_sid[0];
                    return sid;
                }
            }
            catch
            {
                return sid;
            }

            return sid;
        }

        #endregion
    }
}
