/*
 * Serves pages of the patients list to a data-virtualizing list. The count and the page rows come
 * from delegates the owner sets. Each fetched patient is wrapped in a PatientVM that reads its
 * objects and registers with the selection manager as it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BL;
using DataModelAbstraction;
using DataVirtualization;
using NewBL;

namespace VM.NewViewModel
{
  /// <summary>
  /// Pages of the patients list, as view models that show their selection.
  /// </summary>
  public class PatientItemsProvider : IItemsProvider<PatientVM>
  {
    private readonly INewBL_Patient mPatientBL;
    private readonly INewBL_Plan mPlanBL;
    private readonly INewBL_Series mSeriesBL;
    private readonly ISelectionManager mSelectionManager;

    public PatientItemsProvider(DatabaseBL _patient_dbl, INewBL_Patient _patient_bl, INewBL_Plan _plan_bl, INewBL_Series _series_bl, ISelectionManager _selection_manager)
    {
      mPatientBL = _patient_bl;
      mPlanBL = _plan_bl;
      mSeriesBL = _series_bl;
      mSelectionManager = _selection_manager;
    }

    public Func<int?> GetCount { get; set; }

    public Func<int, int, IList<IPatientDMA>> GetFetchRange { get; set; }

    public int FetchCount()
    {
      // With no count delegate, or one that returns null, the list has zero items.
      return GetCount?.Invoke() ?? 0;
    }

    public IList<PatientVM> FetchRange(int _start_index, int _count)
    {
      return GetFetchRange(_start_index, _count)
        .Select(patient => new PatientVM(patient, mPatientBL, mPlanBL, mSeriesBL, mSelectionManager)).ToList();
    }
  }
}
