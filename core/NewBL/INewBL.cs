using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataModelAbstraction;
using Usuals;

namespace NewBL
{
  public interface INewBL_Patient
  {
    /// <summary>
    /// Raised for each patient that enters the store.
    /// </summary>
    event EventHandler<EventTools.AddedEventArgs<IPatientDMA>> PatientAdded;

    /// <summary>
    /// The id of the patient's plan when the patient has exactly one, else null.
    /// </summary>
    Task<long?> GetSinglePlanAsync(long _patient_id);
  }

  /// <summary>
  /// The objects of the store: plans, doses, structure sets, series, their images, RT images.
  /// </summary>
  public interface INewBL_ObjectQueries
  {
    ObjectRecord GetObject(long _db_id);

    IList<ObjectRecord> GetPatientObjects(long _patient_id);
  }

  public interface INewBL_Plan : INewBL_ObjectQueries
  {
  }

  public interface INewBL_Series : INewBL_ObjectQueries
  {
  }

  /// <summary>
  /// An object as the store holds it. ParentUID is the UID the object refers to: the structure
  /// set of a plan, the plan of a dose, the series of a structure set or of an image.
  /// </summary>
  public class ObjectRecord
  {
    public long DbID { get; set; }

    public long PatientDbID { get; set; }

    public string Kind { get; set; }

    public string UID { get; set; }

    public string ParentUID { get; set; }

    public string Label { get; set; }

    public string Name { get; set; }

    public int? Number { get; set; }

    public string FrameOfReferenceUID { get; set; }

    public string Path { get; set; }
  }

  /// <summary>
  /// The files of the selected items.
  /// </summary>
  public interface IExportDBL
  {
    /// <summary>
    /// The patient's name and the files of the object, or of the whole patient when no object
    /// is given.
    /// </summary>
    IList<(string PatientName, string Path)> GetFiles(long _patient_id, long? _db_id);
  }

  public interface INewBL_Export
  {
    /// <summary>
    /// Copies the files under the folder, in a folder per patient; returns how many were copied.
    /// </summary>
    int Export(IEnumerable<(string PatientName, string Path)> _files, string _folder, string _name_not_available);
  }
}
