namespace BLCommon
{
  /// <summary>
  /// A running task shown to the user.
  /// </summary>
  public interface IAction
  {
    bool TaskInProgress { get; set; }
  }
}
