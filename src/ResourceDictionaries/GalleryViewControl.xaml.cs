// General
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
// RTMedes Usings

// Usuals
using Usuals;

namespace Telvivel.ResourceDictionaries
{
    public partial class GalleryViewControlClass : UserControl
    {
        #region Properties
        /// <summary>
        /// Delay in seconds before a scheduled list refresh
        /// </summary>
        const int ListRefreshSeconds = 5;

        /// <summary>
        /// Button used to clear patients selection
        /// </summary>
        System.Windows.Controls.Button mClearSelection;

        /// <summary>
        /// Resolves the button lazily by looking up "ClearSelection" inside the
        /// "SelectionInformationBar" template as applied to the SelectionInformationBar element.
        /// Only a found button is cached, so a null result (resource missing or template not yet
        /// applied) is retried on the next access.
        /// </summary>
        System.Windows.Controls.Button ClearSelection
        {
            get
            {
                if (mClearSelection == null)
                {
                    var lResource = TryFindResource("SelectionInformationBar") as ControlTemplate;
                    mClearSelection = lResource?.FindName("ClearSelection", SelectionInformationBar) as System.Windows.Controls.Button;
                }
                return mClearSelection;
            }
        }

        /// <summary>
        /// Application instance captured at construction. AppChanged compares its sender against
        /// it, and its DataFramework supplies PatientBL and the virtual list providers.
        /// </summary>
        private App mApp;

        /// <summary>
        /// UseViewModel resets this flag so that the next added patient rebuilds the virtual list.
        /// </summary>
        bool mPatientAlreadyAdded = false;

        /// <summary>
        /// InitializeComponent must run before the named elements such as SortingRules are used.
        /// The order of the remaining steps does not matter for correctness.
        /// </summary>
        public GalleryViewControlClass()
        {
            mApp = Application.Current as App;
            InitializeComponent();
            Loaded += Window_Loaded;

            // Index 0 picks the first rule of the list. CurrentSortRule is then taken from the
            // combo box, replacing the property's default instance so that later comparisons by ==
            // match a real list entry.
            SortingRules.ItemsSource = VM.SortRule_VM.GetSortRulesList();
            SortingRules.SelectedIndex = 0;
            CurrentSortRule = SortingRules.SelectedValue as VM.SortRule_VM;

            RefreshActionTimer.Tick += RefreshActionTimerTick;

            mApp.PropertyChanged += AppChanged;
            PatientBL = mApp.DataFramework.PatientBL;
            // The wrapped delegate is kept in a field so that the very same instance can be
            // removed in AppChanged and ReleaseViewModel. A freshly created wrapper would not
            // match the subscribed one and so would not be removed.
            mPatientAddedHandler = Usuals.EventTools.EventHandlerDispatched<Usuals.EventTools.AddedEventArgs<DataModelAbstraction.IPatientDMA>>(PatientBL_PatientAdded);
            PatientBL.PatientAdded += mPatientAddedHandler;
        }

        /// <summary>
        /// The rule currently applied. Its SortDirection is changed in place when the same combo
        /// item is clicked again, and it feeds both GetSortRule for the data source and
        /// GetSortDesctiption for the view.
        /// </summary>
        public VM.SortRule_VM CurrentSortRule { get; set; } = new VM.SortRule_VM();

        /// <summary>
        /// Map of expandable objects to bool
        /// </summary>
        protected Dictionary<Object, bool> mObjectsToExpander = new Dictionary<Object, bool>();

        /// <summary>
        /// Map of Patient to PropertyChangedEventHandler
        /// </summary>
        Dictionary<VM.Patient_VM, PropertyChangedEventHandler> mPropertyChangedhandlerEventHandlers = new Dictionary<VM.Patient_VM, PropertyChangedEventHandler>();

        /// <summary>
        /// One-shot refresh timer. ScheduleListRefresh starts it, and RefreshActionTimerTick stops
        /// it on its first tick. As a DispatcherTimer, its ticks run on the UI thread.
        /// </summary>
        DispatcherTimer RefreshActionTimer = new DispatcherTimer();
        #endregion

        #region IWindow Interface Implementation
        /// <summary>
        /// Runs once per control, because it unsubscribes itself at the end. It applies the initial
        /// sort, which also builds the virtual list, and hands the selection manager to the
        /// ClearSelection button now that the templates can be resolved.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (SortingRules.SelectedItem is VM.SortRule_VM)
            {
                UpdateSorting();
            }

            // When DataContext is not a GalleryViewModel, the ClearSelection button receives null
            // as its context.
            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;
            UpdateChildrenDataContexts(lGalleryViewModel?.SelectionManager);
            if (Search_Box != null)
            {
                Search_Box.Focusable = true;
            }

            Loaded -= Window_Loaded;
        }

        /// <summary>
        /// Set the viewmodel for this view
        /// </summary>
        /// <param name="_view_model"></param>
        public void UseViewModel(object _view_model)
        {
            // DataContext is set first because every later step (filtering, list rebuilds,
            // AppChanged) reads the view model back from DataContext.
            DataContext = _view_model;

            var lGalleryViewModel = _view_model as VM.GalleryViewModel;
            if (lGalleryViewModel != null)
            {
                UpdateChildrenDataContexts(lGalleryViewModel?.SelectionManager);
                (Share.Command as Telvivel.Commands.ExportCommand)?.UpdateSelectionManager(lGalleryViewModel?.SelectionManager);

                // Each patient added to the list is then hooked for PropertyChanged in
                // PatientList_CollectionChanged. ReleaseViewModel removes this subscription again.
                if (lGalleryViewModel.PatientList is INotifyCollectionChanged lCollectionChanged)
                {
                    lCollectionChanged.CollectionChanged += PatientList_CollectionChanged;
                }
                lGalleryViewModel.VisibilityManager.FilterTextChanged += VisibilityManager_FilterTextChanged;
                
                // The text already in the search box is carried over to the new view model. The
                // boolean that SetFilterText returns decides in UpdateFiltering whether a filter
                // is installed on the view at all.
                var lFilterResult = lGalleryViewModel.VisibilityManager.SetFilterText(Search_Box.Text);
                UpdateFiltering(lFilterResult);

                // Re-arms PatientBL_PatientAdded, so that the first patient added after this view
                // model arrives rebuilds the whole virtual list instead of only updating it.
                mPatientAlreadyAdded = false;

                // ReleaseViewModel detached these, and the data framework may have been replaced
                // since.
                mApp.PropertyChanged -= AppChanged;
                mApp.PropertyChanged += AppChanged;
                // Calling the handler directly with "DataFramework" re-points PatientBL at the
                // current framework and re-attaches mPatientAddedHandler there. This restores the
                // subscription that ReleaseViewModel dropped.
                AppChanged(mApp, new PropertyChangedEventArgs("DataFramework"));
            }
        }

        /// <summary>
        /// Removes the viewmodel from this view
        /// </summary>
        /// <param name="_running_actions"></param>
        public void ReleaseViewModel(ref List<object> _running_actions)
        {
            // Detaches this control from the gallery view model, releases that view model, then
            // always installs a PlainViewModel. The last step happens even when no gallery view
            // model was set.
            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;
            if (lGalleryViewModel != null)
            {
                // remember running informations
                foreach (var lInformation in lGalleryViewModel?.InformationContainer.Information)
                {
                    // Entries about a missing database or a database error are not carried over to
                    // the next view model.
                    if (lInformation is VM.InformationNoDatabase_VM || lInformation is VM.InformationDatabaseError_VM) continue;
                    if (lInformation is VM.ExportAction ||
                        lInformation is VM.IInformation)
                    {
                        // A null list just collects nothing, because the Add call is
                        // null-conditional.
                        _running_actions?.Add(lInformation);
                    }
                }
                // removing all delegated handlers before disposal
                foreach (var lKeyValue in mPropertyChangedhandlerEventHandlers)
                {
                    // Every patient subscribed in PatientList_CollectionChanged is unsubscribed
                    // here with the handler stored for it. The map is cleared afterwards.
                    lKeyValue.Key.PropertyChanged -= lKeyValue.Value;
                }
                mPropertyChangedhandlerEventHandlers.Clear();
                mObjectsToExpander.Clear();

                if (lGalleryViewModel.PatientList is INotifyCollectionChanged lCollectionChanged)
                {
                    lCollectionChanged.CollectionChanged -= PatientList_CollectionChanged;
                }
                lGalleryViewModel.VisibilityManager.FilterTextChanged -= VisibilityManager_FilterTextChanged;
                // Nor do the application and its data framework keep a released control.
                mApp.PropertyChanged -= AppChanged;
                // Removes the handler from the current PatientBL. UseViewModel re-attaches it
                // through AppChanged.
                PatientBL.PatientAdded -= mPatientAddedHandler;
                // Release is called only after all of this control's handlers have been detached
                // from the view model.
                lGalleryViewModel.Release();
            }

            var lViewModel = new VM.PlainViewModel();            
            // The plain view model receives the existing actions of the current data framework. A
            // null mApp passes null here.
            App.AddExistingActions(lViewModel, mApp?.DataFramework);
            DataContext = lViewModel;
        }
        #endregion

        /// <summary>
        /// Filter words are fixed when the virtual list's provider is created, so any change to the
        /// filter text rebuilds the list.
        /// </summary>
        private void VisibilityManager_FilterTextChanged(object sender, EventTools.AddedEventArgs<object> e)
        {
            InitializePatientsVirtualList();
        }

        /// <summary>
        /// Patient business layer whose PatientAdded event this control listens to. AppChanged
        /// swaps it when the data framework changes.
        /// </summary>
        public NewBL.INewBL_Patient PatientBL { get; set; }

        /// <summary>
        /// Sends typed text to the search box, or to a text box named "IsolineTextBox" when that is
        /// the source. Empty text returns before e.Text[0] is read.
        /// </summary>
        public void Window_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length == 0) return;

            TextBox lTextBox = Search_Box;
            if (e.OriginalSource is TextBox)
            {
                var lSelectedTextBox = e.OriginalSource as TextBox;
                if (lSelectedTextBox.Name == "IsolineTextBox")
                {
                    lTextBox = lSelectedTextBox;
                }
            }

            // Control characters such as backspace or escape leave focus and selection alone.
            if (char.IsControl(e.Text[0])) return;

            // When the box is not focused, its existing text is selected and keyboard focus is
            // moved to it.
            if (!lTextBox.IsFocused)
            {
                lTextBox.SelectAll();
                Keyboard.Focus(lTextBox);
            }
        }

        /// <summary>
        /// Rebuilds the data-side list with the current rule, then sets the view's own sort order,
        /// reapplies the filter and refreshes. When the view source cannot be found, only the
        /// rebuild happens.
        /// </summary>
        void UpdateSorting()
        {
            InitializePatientsVirtualList();

            CollectionViewSource lViewSource = GetCollectionViewSource();
            if (lViewSource == null)
                return;

            var lSortDescription = GetSortDesctiption(CurrentSortRule);
            lViewSource.SortDescriptions.Clear();
            lViewSource.SortDescriptions.Add(lSortDescription);
            // A descending sort on a boolean puts true before false, so plan objects come first
            // among items whose primary key is equal.
            lViewSource.SortDescriptions.Add(new SortDescription("IsPlanObject", ListSortDirection.Descending));
            var lListView = (ListCollectionView)lViewSource.View;
            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;

            if ((lListView != null) && (lGalleryViewModel != null))
            {
                var lFilterResult = lGalleryViewModel.VisibilityManager.SetFilterText(Search_Box.Text);
                UseFilter(lListView, lFilterResult);
                lListView.Refresh();
            }
        }

        /// <summary>
        /// Disposes the previous virtual list before replacing it. When CreatePatientsVirtualList
        /// returns null, PatientsVirtualList becomes null.
        /// </summary>
        public void InitializePatientsVirtualList()
        {            
            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;
            if (lGalleryViewModel != null)
            {
                var lFilterStrings = lGalleryViewModel.VisibilityManager.ParsedFilterWords.AsQueryable();
                var lSortRule = GetSortRule(CurrentSortRule);
                lGalleryViewModel.PatientsVirtualList?.Dispose();
                lGalleryViewModel.PatientsVirtualList = CreatePatientsVirtualList(lFilterStrings, lSortRule);
            }
        }

        public void UpdatePatientsVirtualList()
        {
            var lVM = this.DataContext as VM.GalleryViewModel;
            // Does nothing when DataContext is not a GalleryViewModel.
            lVM?.UpdatePatientsVirtualList();
        }

        /// <summary>
        /// Maps the view rule onto the data-model rule, starting from Time/Ascending for values
        /// that match no case. For example, Date/Descending becomes Time/Descending and
        /// Alphabetic/Ascending becomes Alphabetic/Ascending.
        /// </summary>
        DataModelAbstraction.PatientSortRule GetSortRule(VM.SortRule_VM _sortrule)
        {
            var newProperty = DataModelAbstraction.PatientSortProperty.Time;
            var newDirection = DataModelAbstraction.SortDirection.Ascending;
            switch (_sortrule.SortDirection)
            {
                case VM.SortDirection.Ascending:
                    newDirection = DataModelAbstraction.SortDirection.Ascending;
                    break;
                case VM.SortDirection.Descending:
                    newDirection = DataModelAbstraction.SortDirection.Descending;
                    break;
            }

            switch (_sortrule.Rule)
            {
                case VM.PatientSortRule.Alphabetic:
                    newProperty = DataModelAbstraction.PatientSortProperty.Alphabetic;
                    break;
                case VM.PatientSortRule.ID:
                    newProperty = DataModelAbstraction.PatientSortProperty.ID;
                    break;
                case VM.PatientSortRule.Date:
                    newProperty = DataModelAbstraction.PatientSortProperty.Time;
                    break;
            }
            return new DataModelAbstraction.PatientSortRule(newProperty, newDirection);
        }


        /// <summary>
        /// Returns null when the framework, PatientBL or PlanBL is missing, or when the provider's
        /// count has no value. It reads SelectionManager from DataContext, so it expects a
        /// GalleryViewModel there, as InitializePatientsVirtualList ensures.
        /// </summary>
        DataVirtualization.VirtualizingCollection<VM.NewViewModel.PatientVM> CreatePatientsVirtualList(IQueryable<String> _filter_strings, DataModelAbstraction.PatientSortRule _sort_rule)
        {
            DataVirtualization.VirtualizingCollection<VM.NewViewModel.PatientVM> lResult = null;
            var lDataFramework = mApp?.DataFramework;
            if (lDataFramework?.PatientBL == null) return lResult;
            if (lDataFramework?.PlanBL == null) return lResult;

            var newProvider = lDataFramework.GetPatientProvider(_filter_strings, _sort_rule);

            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;
            // Count is called once here as a check. The same delegate is then handed to the
            // collection as GetCount for later calls.
            if (newProvider.Count().HasValue)
            {
                lResult = new DataVirtualization.AsyncVirtualizingCollection<VM.NewViewModel.PatientVM>(
                    new VM.NewViewModel.PatientItemsProvider(lDataFramework.PatientDBL, lDataFramework.PatientBL, lDataFramework.PlanBL, lDataFramework.SeriesBL, lGalleryViewModel.SelectionManager)
                    {
                        GetCount = newProvider.Count,
                        GetFetchRange = newProvider.PatientsRange
                    }
                , 70, 10000);
            }
            return lResult;
        }

        /// <summary>
        /// Finds the named CollectionViewSource inside the "GalleryContentView" template as applied
        /// to GalleryViewContent. Returns null when the resource is missing or the name is not
        /// found.
        /// </summary>
        public CollectionViewSource GetCollectionViewSource()
        {
            ControlTemplate lResourceTemplate = TryFindResource("GalleryContentView") as ControlTemplate;
            if (lResourceTemplate == null)
                return null;
            return lResourceTemplate.FindName("ObjectsCollectionViewSource", GalleryViewContent) as CollectionViewSource;
        }

        /// <summary>
        /// Same template lookup as GetCollectionViewSource, for a control with any name.
        /// </summary>
        public Control GetControl(string _name)
        {
            ControlTemplate lResourceTemplate = TryFindResource("GalleryContentView") as ControlTemplate;
            if (lResourceTemplate == null)
                return null;
            return lResourceTemplate.FindName(_name, GalleryViewContent) as Control;
        }

        /// <summary>
        /// Builds the view-side sort on property paths of each item. For example, ID/Descending
        /// gives ("PatientObjects.Patient.ID", Descending). "Plan.Patient.Name" is kept only when
        /// the rule matches none of the three cases.
        /// </summary>
        SortDescription GetSortDesctiption(VM.SortRule_VM _sort_rule)
        {
            String lProperty = "Plan.Patient.Name";
            ListSortDirection lDirection = ListSortDirection.Ascending;

            switch (_sort_rule.SortDirection)
            {
                case VM.SortDirection.Ascending:
                    lDirection = ListSortDirection.Ascending;
                    break;
                case VM.SortDirection.Descending:
                    lDirection = ListSortDirection.Descending;
                    break;
            }

            switch (_sort_rule.Rule)
            {
                case VM.PatientSortRule.ID:
                    lProperty = "PatientObjects.Patient.ID";
                    break;
                case VM.PatientSortRule.Alphabetic:
                    lProperty = "PatientObjects.Patient.Name";
                    break;
                case VM.PatientSortRule.Date:
                    lProperty = "PatientObjects.Patient.DisplayDateTime";
                    break;
            }
            var lSortDescription = new SortDescription(lProperty, lDirection);
            return lSortDescription;
        }

        void ComboboxRefreshItems(object sender, EventArgs e)
        {
            // Makes the combo box regenerate its items from the rule list.
            SortingRules.Items.Refresh();
        }

        /// <summary>
        /// Clicking the current rule again flips its direction, for example Date/Ascending to
        /// Date/Descending. Clicking another rule makes that rule current with the direction stored
        /// on it. Either way the list is re-sorted.
        /// </summary>
        void ComboBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var lComboBoxItem = sender as ComboBoxItem;
            if (lComboBoxItem == null)
                return;

            var lSortRule = lComboBoxItem.Content as VM.SortRule_VM;
            if (lSortRule == null)
                return;

            if (CurrentSortRule == lSortRule)
            {
                //toggle sortindirection
                if (CurrentSortRule.SortDirection == VM.SortDirection.Ascending)
                {
                    CurrentSortRule.SortDirection = VM.SortDirection.Descending;
                }
                else
                {
                    CurrentSortRule.SortDirection = VM.SortDirection.Ascending;
                }
            }
            else
            {
                CurrentSortRule = lSortRule;
            }
            UpdateSorting();
        }

        /// <summary>
        /// Only Add and Remove are handled. Dictionary.Add throws when a patient that is still
        /// recorded is added again.
        /// </summary>
        private void PatientList_CollectionChanged(object _sender, NotifyCollectionChangedEventArgs _e)
        {
            switch (_e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var lItem in _e.NewItems)
                    {
                        var lPatient = lItem as VM.Patient_VM;
                        if (lPatient != null)
                        {
                            lPatient.PropertyChanged += Patient_PropertyChanged;
                            mPropertyChangedhandlerEventHandlers.Add(lPatient, Patient_PropertyChanged);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var lItem in _e.OldItems)
                    {
                        var lPatient = lItem as VM.Patient_VM;
                        if (lPatient != null)
                        {
                            lPatient.PropertyChanged -= Patient_PropertyChanged;
                            mPropertyChangedhandlerEventHandlers.Remove(lPatient);
                            // Expander state is kept both for the patient and for its
                            // NonPlanObjects container, so both keys are dropped.
                            mObjectsToExpander.Remove(lPatient);
                            mObjectsToExpander.Remove(lPatient.NonPlanObjects);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Only DisplayDateTime triggers a refresh, as a delayed one through ScheduleListRefresh.
        /// Nothing happens while the view source cannot be found.
        /// </summary>
        private void Patient_PropertyChanged(object _sender, PropertyChangedEventArgs _e)
        {
            var lPatient = EventTools.SenderEvaluate<VM.Patient_VM>(_sender);
            if (lPatient == null) return;

            var lPropertyName = _e.PropertyName;
            switch (lPropertyName)
            {
                case "DisplayDateTime":
                    var lViewSource = GetCollectionViewSource();
                    if (lViewSource == null) return;
                    ScheduleListRefresh();
                    break;
            }
        }

        /// <summary>
        /// Applies the new filter text and then clears the selection of every patient. It reselects
        /// them all only when AllSelected was true, so a mixed selection (null) ends with nothing
        /// selected.
        /// </summary>
        private void EditBoxKey(object sender, TextChangedEventArgs e)
        {
            var lEditBox = sender as TextBox;
            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;
            if ((lEditBox == null) || (lGalleryViewModel == null))
            {
                return;
            }

            var lFilterResult = lGalleryViewModel.VisibilityManager.SetFilterText(lEditBox.Text);
            UpdateFiltering(lFilterResult);

            var lAll = lGalleryViewModel?.PatientList as IEnumerable<VM.ISelectable>;
            var lAllSelected = lGalleryViewModel.SelectionManager.AllSelected;
            lGalleryViewModel.SelectionManager.SelectAll(false, lAll);
            if (lAllSelected.HasValue && lAllSelected.Value == true)
            {
                lGalleryViewModel.SelectionManager.SelectAll(true, lAll);
            }
        }

        /// <summary>
        /// Does nothing while the view source or its view is unavailable.
        /// </summary>
        void UpdateFiltering(Boolean _use_filter)
        {
            var lViewSource = GetCollectionViewSource();
            var lListView = (ListCollectionView)lViewSource?.View;
            if (lListView == null) return;
            UseFilter(lListView, _use_filter);
            lListView.Refresh();
        }

        /// <summary>
        /// Use CustomFilter when true else set Filter to null and Disable LiveFiltering
        /// </summary>
        /// <param name="_view"></param>
        /// <param name="_use_filter"></param>
        void UseFilter(ListCollectionView _view, Boolean _use_filter)
        {
            if (_use_filter)
            {
                _view.Filter = CustomFilter;
            }
            else
            {
                _view.Filter = null;
            }
            // Live filtering follows the same flag, so it is off whenever no filter is set.
            _view.IsLiveFiltering = _use_filter;
        }

        /// <summary>
        /// Finds the item's patient through whichever of the four item types it is, checked in that
        /// order, and asks the visibility manager. Items of other types, items without a patient,
        /// and all items when DataContext is not a gallery view model are hidden.
        /// </summary>
        private bool CustomFilter(object item)
        {
            var lGalleryViewModel = this.DataContext as VM.GalleryViewModel;
            var lObjectBeam = item as VM.Beam_VM;
            var lObjectSetup = item as VM.ApplicationSetup_VM;
            var lArtificialPlanChild = item as VM.ArtificialPlanChild_VM;
            var lNonPlanChildren = item as VM.NonPlanObjectsContainer;

            if (lGalleryViewModel == null) return false;

            VM.IPatientObjects_VM lPatientObjects = null;
            if (lObjectBeam != null)
            {
                lPatientObjects = lObjectBeam.PatientObjects;
            }
            else if (lObjectSetup != null)
            {
                lPatientObjects = lObjectSetup.PatientObjects;
            }
            else if (lArtificialPlanChild != null)
            {
                lPatientObjects = lArtificialPlanChild.PatientObjects;
            }
            else if (lNonPlanChildren != null)
            {
                lPatientObjects = lNonPlanChildren.PatientObjects;
            }

            if (lPatientObjects == null || lPatientObjects.Patient == null) return false;

            var lFilterResult = lGalleryViewModel.VisibilityManager.PatientFilter(lPatientObjects.Patient);
            return lFilterResult;
        }

        private void RefreshActionTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each scheduled refresh run once.
            RefreshActionTimer.Stop();
            var lViewSource = GetCollectionViewSource();
            if (lViewSource == null) return;
            lViewSource.View.Refresh();
        }

        protected void ScheduleListRefresh()
        {
            // A pending refresh absorbs later requests. Several DisplayDateTime changes within the
            // window lead to one refresh, ListRefreshSeconds (5) seconds after the first request.
            if (RefreshActionTimer.IsEnabled) return;
            RefreshActionTimer.Interval = new TimeSpan(0, 0, ListRefreshSeconds);
            RefreshActionTimer.Start();
        }

        private void UpdateChildrenDataContexts(Object _data_context)
        {
            if (ClearSelection != null)
            {
                // Only the ClearSelection button receives the context, and only once it has been
                // found.
                ClearSelection.DataContext = _data_context;
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so changes made by callers act on this control's
        /// state.
        /// </summary>
        public Dictionary<object, bool> ObjectExpanders => mObjectsToExpander;

        /// <summary>
        /// Eventhandler for the changing of the current Application's DataFramework
        /// </summary>
        /// <param name="_sender"></param>
        /// <param name="_e"></param>
        private void AppChanged(object _sender, PropertyChangedEventArgs _e)
        {
            // Events from any other sender are ignored. On a DataFramework change, the
            // added-patient handler moves from the old PatientBL to the new one. The virtual list
            // is not rebuilt here.
            if (_sender != mApp) return;

            if (_e.PropertyName == "DataFramework")
            {
                PatientBL.PatientAdded -= mPatientAddedHandler;
                PatientBL = mApp.DataFramework.PatientBL;
                PatientBL.PatientAdded += mPatientAddedHandler;
            }
        }

        private EventHandler<EventTools.AddedEventArgs<DataModelAbstraction.IPatientDMA>> mPatientAddedHandler;

        /// <summary>
        /// The first added patient after construction or UseViewModel rebuilds the list. Every
        /// call, including that first one, then asks the view model to update it.
        /// </summary>
        void PatientBL_PatientAdded(object sender, EventTools.AddedEventArgs<DataModelAbstraction.IPatientDMA> e)
        {
            if (!mPatientAlreadyAdded)
            {
                mPatientAlreadyAdded = true;
                InitializePatientsVirtualList();                
            }
            UpdatePatientsVirtualList();
        }
    }
}
