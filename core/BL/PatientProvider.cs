/*
 * Holds one filter and one sort rule and forwards each count or page request to the store, which
 * runs a fresh query every time.
 */
using System.Collections.Generic;
using System.Linq;
using DataModelAbstraction;

namespace BL
{
  /// <summary>
  /// The filtered and sorted patients of the store, a page at a time.
  /// </summary>
  public class PatientProvider
  {
    private readonly DatabaseBL mStore;
    private readonly IList<string> mFilterWords;
    private readonly PatientSortRule mSortRule;

    public PatientProvider(DatabaseBL _store, IEnumerable<string> _filter_words, PatientSortRule _sort_rule)
    {
      mStore = _store;
      // The words are copied once here; null becomes an empty list, so every patient matches.
      mFilterWords = _filter_words?.ToList() ?? new List<string>();
      mSortRule = _sort_rule;
    }

    public int? Count()
    {
      // Always has a value here, since the store returns a plain count.
      return mStore.CountPatients(mFilterWords);
    }

    public IList<IPatientDMA> PatientsRange(int _start, int _count)
    {
      return mStore.GetPatients(mFilterWords, mSortRule, _start, _count);
    }
  }
}
