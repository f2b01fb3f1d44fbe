/*
 * Pairs a patient sort key (alphabetic, ID or time) with a direction; both are set once in the
 * constructor to order the patients list.
 */
namespace DataModelAbstraction
{
  public enum PatientSortProperty
  {
    Alphabetic,
    ID,
    Time,
  }

  public enum SortDirection
  {
    Ascending,
    Descending,
  }

  /// <summary>
  /// The order of the patients list.
  /// </summary>
  public class PatientSortRule
  {
    public PatientSortRule(PatientSortProperty _property, SortDirection _direction)
    {
      Property = _property;
      Direction = _direction;
    }

    public PatientSortProperty Property { get; }

    public SortDirection Direction { get; }
  }
}
