/*
 * View models for the nodes of the patients list. A patient node reads all of its objects through
 * the plan logic and builds one child node per object of a known kind, plus an all-data node. When
 * a selection manager is given, every node built here is registered with it, so IsSelected starts
 * out matching the current selection. Child nodes carry their patient's database id as PatientID,
 * so a selection entry can be traced back to its patient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModelAbstraction;
using NewBL;

namespace VM.NewViewModel
{
  /// <summary>
  /// A node of the patients list: a patient or one of its objects.
  /// </summary>
  public abstract class NodeVM : ViewModelBase
  {
    private bool mIsSelected;

    /// <summary>
    /// DbID and NodeType together identify a node for selection; DbID alone can repeat, since the
    /// all-data node reuses its patient's DbID.
    /// </summary>
    protected NodeVM(long _db_id, NodeType _type, long? _patient_id, string _name)
    {
      DbID = _db_id;
      NodeType = _type;
      PatientID = _patient_id;
      Name = _name;
    }

    public long DbID { get; }

    public NodeType NodeType { get; }

    public long? PatientID { get; }

    public string Name { get; protected set; }

    public bool IsSelected
    {
      get { return mIsSelected; }
      set { SetField(ref mIsSelected, value); }
    }
  }

  public class PatientVM : NodeVM
  {
    private readonly ISelectionManager mSelectionManager;

    public PatientVM(IPatientDMA _patient, INewBL_Patient _patient_bl, INewBL_Plan _plan_bl, INewBL_Series _series_bl, ISelectionManager _selection_manager)
      : base(_patient.DbID, NodeType.Patient, _patient.DbID, _patient.Name)
    {
      ID = _patient.ID;
      DisplayDateTime = _patient.DisplayDateTime;
      PatientBL = _patient_bl;
      PlanBL = _plan_bl;
      SeriesBL = _series_bl;
      mSelectionManager = _selection_manager;
      // Refresh runs in the constructor, so the child lists are filled and registered before the
      // node is returned.
      Refresh();
    }

    public string ID { get; }

    public DateTime? DisplayDateTime { get; }

    public INewBL_Patient PatientBL { get; }

    public INewBL_Plan PlanBL { get; }

    public INewBL_Series SeriesBL { get; }

    public IList<PlanVM> Plans { get; private set; }

    public IList<SeriesVM> Series { get; private set; }

    public IList<DoseVM> Doses { get; private set; }

    public IList<StructureSetVM> StructureSets { get; private set; }

    public IList<RTImageVM> RTImages { get; private set; }

    public AllDataVM AllData { get; private set; }

    /// <summary>
    /// Reads the patient's objects from the store again.
    /// </summary>
    public void Refresh()
    {
      // One read of all the patient's objects; each Nodes call below filters it by its Kind
      // string, and objects of any other kind get no node.
      IList<ObjectRecord> objects = PlanBL.GetPatientObjects(DbID);
      Plans = Nodes(objects, "Plan", o => new PlanVM(this, o));
      Series = Nodes(objects, "Series", o => new SeriesVM(this, o));
      Doses = Nodes(objects, "Dose", o => new DoseVM(o));
      StructureSets = Nodes(objects, "StructureSet", o => new StructureSetVM(o));
      RTImages = Nodes(objects, "RTImage", o => new RTImageVM(o));
      // A new all-data node is made on every refresh and registered like the children.
      AllData = new AllDataVM(this);
      mSelectionManager?.Register(this);
      mSelectionManager?.Register(AllData);
      // An empty property name tells listeners that every property may have changed, which covers
      // all the replaced lists at once.
      NotifyPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Keeps records whose Kind matches exactly, in their stored order, builds each node with the
    /// factory and registers it; no match gives an empty list.
    /// </summary>
    private List<T> Nodes<T>(IList<ObjectRecord> _objects, string _kind, Func<ObjectRecord, T> _create) where T : NodeVM
    {
      List<T> nodes = _objects.Where(o => o.Kind == _kind).Select(_create).ToList();
      nodes.ForEach(node => mSelectionManager?.Register(node));
      return nodes;
    }
  }

  public class PlanVM : NodeVM
  {
    /// <summary>
    /// A plan without a Name is shown by its Label.
    /// </summary>
    public PlanVM(PatientVM _patient, ObjectRecord _plan)
      : base(_plan.DbID, NodeType.Plan, _patient.DbID, _plan.Name ?? _plan.Label)
    {
      Patient = _patient;
      PlanBL = _patient.PlanBL;
    }

    public PatientVM Patient { get; }

    public INewBL_Plan PlanBL { get; }
  }

  public class SeriesVM : NodeVM
  {
    /// <summary>
    /// The shown name is Label and Number joined as text, for example label A and number 2 give A2.
    /// </summary>
    public SeriesVM(PatientVM _patient, ObjectRecord _series)
      : base(_series.DbID, NodeType.Series, _patient.DbID, _series.Label + _series.Number)
    {
      Patient = _patient;
      SeriesBL = _patient.SeriesBL;
    }

    public PatientVM Patient { get; }

    public INewBL_Series SeriesBL { get; }
  }

  public class DoseVM : NodeVM
  {
    /// <summary>
    /// Dose, structure set and RT image nodes take PatientID from the record itself, not from a
    /// PatientVM.
    /// </summary>
    public DoseVM(ObjectRecord _dose)
      : base(_dose.DbID, NodeType.Dose, _dose.PatientDbID, _dose.Label)
    {
    }
  }

  public class StructureSetVM : NodeVM
  {
    public StructureSetVM(ObjectRecord _structure_set)
      : base(_structure_set.DbID, NodeType.StructureSet, _structure_set.PatientDbID, _structure_set.UID)
    {
    }
  }

  public class RTImageVM : NodeVM
  {
    public RTImageVM(ObjectRecord _rt_image)
      : base(_rt_image.DbID, NodeType.RTImage, _rt_image.PatientDbID, _rt_image.Label)
    {
    }
  }

  /// <summary>
  /// All the data of a patient, as one node.
  /// </summary>
  public class AllDataVM : NodeVM
  {
    /// <summary>
    /// The name passed is null, so Name stays null for this node.
    /// </summary>
    public AllDataVM(PatientVM _patient)
      : base(_patient.DbID, NodeType.AllData, _patient.DbID, null)
    {
      Patient = _patient;
    }

    public PatientVM Patient { get; }
  }
}
