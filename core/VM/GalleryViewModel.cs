using System;
using System.Collections.ObjectModel;
using System.Linq;
using BL;
using DataModelAbstraction;
using DataVirtualization;
using DM;
using Usuals;
using VM.NewViewModel;

namespace VM
{
  /// <summary>
  /// The patient and plan opened in the viewer.
  /// </summary>
  public interface ICurrentPatientProvider
  {
    PatientVM OpenedPatient { get; }

    void SetOpenedPatient(PatientVM _patient);

    void SetOpenedPlan(PlanVM _plan);
  }

  /// <summary>
  /// The gallery: every patient of the store, the paged patients list, selection, search and the
  /// informations of the progress bar.
  /// </summary>
  public class GalleryViewModel : ViewModelBase, IViewModel, ICurrentPatientProvider
  {
    private readonly DatabaseBL mStore;
    private readonly EventHandler<EventTools.AddedEventArgs<IPatientDMA>> mPatientAddedHandler;
    private VirtualizingCollection<PatientVM> mPatientsVirtualList;
    private PatientVM mCurrentPatient;
    private PatientVM mOpenedPatient;
    private PlanVM mOpenedPlan;

    public GalleryViewModel(ISetupBL _setup_bl, DataModel _data_model, DatabaseBL _bl_class_factory, DatabaseBL _patient_dbl,
      DatabaseBL _dated_bl, IPlanDBL _plan_dbl, DatabaseBL _series_dbl, DatabaseBL _node_bl)
    {
      mStore = _patient_dbl;
      SelectionManager = new SelectionManager(PatientList);
      SynchronizePatients(false);

      mPatientAddedHandler = EventTools.EventHandlerDispatched<EventTools.AddedEventArgs<IPatientDMA>>((sender, e) => AddPatient(e.ObjectAdded));
      mStore.PatientAdded += mPatientAddedHandler;
    }

    #region Properties

    public ObservableCollection<Patient_VM> PatientList { get; } = new ObservableCollection<Patient_VM>();

    /// <summary>
    /// The items of the grouped list, of every patient.
    /// </summary>
    public ObservableCollection<PatientObjectItem_VM> PatientObjects { get; } = new ObservableCollection<PatientObjectItem_VM>();

    /// <summary>
    /// A new list takes in the patients the store holds by then.
    /// </summary>
    public VirtualizingCollection<PatientVM> PatientsVirtualList
    {
      get { return mPatientsVirtualList; }
      set
      {
        SetField(ref mPatientsVirtualList, value);
        SynchronizePatients(false);
      }
    }

    public PatientVM CurrentPatient
    {
      get { return mCurrentPatient; }
      set { SetField(ref mCurrentPatient, value); }
    }

    public PatientVM OpenedPatient
    {
      get { return mOpenedPatient; }
      private set { SetField(ref mOpenedPatient, value); }
    }

    public PlanVM OpenedPlan
    {
      get { return mOpenedPlan; }
      private set { SetField(ref mOpenedPlan, value); }
    }

    public ISelectionManager SelectionManager { get; }

    public VisibilityManager VisibilityManager { get; } = new VisibilityManager();

    public InformationContainer InformationContainer { get; } = new InformationContainer();

    public bool CanCommandExecute
    {
      get { return true; }
    }

    #endregion

    #region Methods

    public void SetOpenedPatient(PatientVM _patient)
    {
      OpenedPatient = _patient;
    }

    public void SetOpenedPlan(PlanVM _plan)
    {
      OpenedPlan = _plan;
    }

    /// <summary>
    /// Reads the patients' objects again, the current patient's included.
    /// </summary>
    public void ForceCurrentPatientRefresh()
    {
      CurrentPatient?.Refresh();
      SynchronizePatients(true);
    }

    /// <summary>
    /// The patients list fetches its count and pages again.
    /// </summary>
    public void UpdatePatientsVirtualList()
    {
      PatientsVirtualList?.Refresh();
    }

    public void DisplayDatabaseError(ErrorWarning_VM _warning)
    {
      InformationContainer.AddInformation(new InformationDatabaseError_VM { Warning = _warning, Text = _warning.ToString() });
    }

    public void DisplayNoDatabase()
    {
      InformationContainer.AddInformation(new InformationNoDatabase_VM { Text = "The program runs without its database." });
    }

    /// <summary>
    /// Drops every subscription this view model made.
    /// </summary>
    public void Release()
    {
      mStore.PatientAdded -= mPatientAddedHandler;
      PatientsVirtualList?.Dispose();
    }

    /// <summary>
    /// Adds the patients missing from the list; the others' objects are read again on request.
    /// </summary>
    private void SynchronizePatients(bool _refresh_objects)
    {
      if (_refresh_objects)
      {
        PatientObjects.Clear();
      }

      int count = mStore.CountPatients(null);
      foreach (IPatientDMA patient in mStore.GetPatients(null, new DataModelAbstraction.PatientSortRule(PatientSortProperty.ID, DataModelAbstraction.SortDirection.Ascending), 0, count))
      {
        Patient_VM patient_vm = PatientList.FirstOrDefault(p => p.DbID == patient.DbID);
        if (patient_vm == null)
        {
          AddPatient(patient);
        }
        else if (_refresh_objects)
        {
          patient_vm.Update(patient, mStore.GetPatientObjects(patient.DbID));
          patient_vm.Objects.ToList().ForEach(PatientObjects.Add);
        }
      }
    }

    private void AddPatient(IPatientDMA _patient)
    {
      if (PatientList.Any(p => p.DbID == _patient.DbID))
      {
        return;
      }

      var patient = new Patient_VM(_patient, mStore.GetPatientObjects(_patient.DbID));
      PatientList.Add(patient);
      patient.Objects.ToList().ForEach(PatientObjects.Add);
    }

    #endregion
  }
}
