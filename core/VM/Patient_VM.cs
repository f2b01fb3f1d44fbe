using System;
using System.Collections.Generic;
using System.Linq;
using DataModelAbstraction;
using NewBL;

namespace VM
{
  /// <summary>
  /// What the grouped gallery list shows of a patient.
  /// </summary>
  public interface IPatientObjects_VM
  {
    Patient_VM Patient { get; }
  }

  /// <summary>
  /// A patient of the gallery's list, with its objects grouped by plan.
  /// </summary>
  public class Patient_VM : ViewModelBase, ISelectable, IPatientObjects_VM
  {
    private DateTime? mDisplayDateTime;
    private bool mIsSelected;

    public Patient_VM(IPatientDMA _patient, IList<ObjectRecord> _objects)
    {
      DbID = _patient.DbID;
      ID = _patient.ID;
      Name = _patient.Name;
      Update(_patient, _objects);
    }

    public long DbID { get; }

    public NodeType NodeType
    {
      get { return NodeType.Patient; }
    }

    public long PatientID
    {
      get { return DbID; }
    }

    public string ID { get; }

    public string Name { get; }

    public DateTime? DisplayDateTime
    {
      get { return mDisplayDateTime; }
      private set { SetField(ref mDisplayDateTime, value); }
    }

    public bool IsSelected
    {
      get { return mIsSelected; }
      set { SetField(ref mIsSelected, value); }
    }

    public Patient_VM Patient
    {
      get { return this; }
    }

    /// <summary>
    /// The items of the grouped list: a plan's beams or application setups (or the plan itself
    /// when it has neither), then the objects outside the plans.
    /// </summary>
    public IList<PatientObjectItem_VM> Objects { get; private set; }

    public NonPlanObjectsContainer NonPlanObjects { get; private set; }

    public void Update(IPatientDMA _patient, IList<ObjectRecord> _objects)
    {
      DisplayDateTime = _patient.DisplayDateTime;
      var objects = new List<PatientObjectItem_VM>();

      foreach (ObjectRecord plan in _objects.Where(o => o.Kind == "Plan"))
      {
        string plan_name = plan.Name ?? plan.Label;
        List<ObjectRecord> children = _objects.Where(o => o.ParentUID == plan.UID && (o.Kind == "Beam" || o.Kind == "ApplicationSetup")).ToList();
        objects.AddRange(children.Select(child => child.Kind == "Beam"
          ? (PatientObjectItem_VM)new Beam_VM(this, plan_name, child.Name)
          : new ApplicationSetup_VM(this, plan_name, child.Name)));
        if (children.Count == 0)
        {
          objects.Add(new ArtificialPlanChild_VM(this, plan_name));
        }
      }

      NonPlanObjects = new NonPlanObjectsContainer(this, _objects.Where(o => o.Kind == "Series" || o.Kind == "Dose" || o.Kind == "StructureSet" || o.Kind == "RTImage")
        .Select(o => o.Kind + " " + (o.Label ?? o.Name ?? o.UID)).ToList());
      objects.Add(NonPlanObjects);
      Objects = objects;
    }
  }

  /// <summary>
  /// An item of the grouped gallery list.
  /// </summary>
  public abstract class PatientObjectItem_VM
  {
    protected PatientObjectItem_VM(IPatientObjects_VM _patient_objects, string _plan_name, string _name, bool _is_plan_object)
    {
      PatientObjects = _patient_objects;
      PlanName = _plan_name;
      Name = _name;
      IsPlanObject = _is_plan_object;
    }

    public IPatientObjects_VM PatientObjects { get; }

    public string PlanName { get; }

    public string Name { get; }

    public bool IsPlanObject { get; }
  }

  public class Beam_VM : PatientObjectItem_VM
  {
    public Beam_VM(IPatientObjects_VM _patient_objects, string _plan_name, string _name)
      : base(_patient_objects, _plan_name, _name, true)
    {
    }
  }

  public class ApplicationSetup_VM : PatientObjectItem_VM
  {
    public ApplicationSetup_VM(IPatientObjects_VM _patient_objects, string _plan_name, string _name)
      : base(_patient_objects, _plan_name, _name, true)
    {
    }
  }

  /// <summary>
  /// Stands for a plan that has neither beams nor application setups.
  /// </summary>
  public class ArtificialPlanChild_VM : PatientObjectItem_VM
  {
    public ArtificialPlanChild_VM(IPatientObjects_VM _patient_objects, string _plan_name)
      : base(_patient_objects, _plan_name, _plan_name, true)
    {
    }
  }

  /// <summary>
  /// The objects of a patient outside its plans.
  /// </summary>
  public class NonPlanObjectsContainer : PatientObjectItem_VM
  {
    public NonPlanObjectsContainer(IPatientObjects_VM _patient_objects, IList<string> _objects)
      : base(_patient_objects, null, null, false)
    {
      Objects = _objects;
    }

    public IList<string> Objects { get; }
  }
}
