using Usuals;

namespace DM
{
  /// <summary>
  /// The coordinate system shared by a series, its plan, dose and structure set.
  /// </summary>
  public class FrameOfReference : InstanceCounter<FrameOfReference>
  {
    public FrameOfReference(string _uid)
    {
      UID = _uid;
    }

    public string UID { get; }
  }
}
