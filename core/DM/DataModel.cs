/*
 * A class with no members of its own; all it has comes from InstanceCounter<DataModel>.
 */
using Usuals;

namespace DM
{
  public class DataModel : InstanceCounter<DataModel>
  {
  }
}
