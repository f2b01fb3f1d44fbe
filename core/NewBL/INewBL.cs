using System;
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

  public interface INewBL_Plan
  {
  }

  public interface INewBL_Series
  {
  }

  public interface INewBL_ObjectQueries
  {
  }
}
