using System.Collections;
using System.Collections.Generic;

namespace VM
{
  public enum PatientSortRule
  {
    Alphabetic,
    ID,
    Date,
  }

  public enum SortDirection
  {
    Ascending,
    Descending,
  }

  /// <summary>
  /// A sort rule of the gallery; clicking the current rule again turns its direction.
  /// </summary>
  public class SortRule_VM
  {
    public PatientSortRule Rule { get; set; }

    public SortDirection SortDirection { get; set; }

    /// <summary>
    /// The rule and its direction, as the sort box shows them.
    /// </summary>
    public override string ToString()
    {
      return Rule + (SortDirection == SortDirection.Ascending ? " \u2191" : " \u2193");
    }

    public static IEnumerable GetSortRulesList()
    {
      return new List<SortRule_VM>
      {
        new SortRule_VM { Rule = PatientSortRule.Alphabetic },
        new SortRule_VM { Rule = PatientSortRule.ID },
        new SortRule_VM { Rule = PatientSortRule.Date },
      };
    }
  }
}
