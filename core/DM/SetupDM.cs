namespace DM
{
  /// <summary>
  /// The licence keys of this installation.
  /// </summary>
  public class SetupDM
  {
    public string ActivationKey { get; set; }

    /// <summary>
    /// The key of this computer that offline activation sends to the licence server.
    /// </summary>
    public string ComputerKey { get; set; }

    /// <summary>
    /// True when the keys are to be validated offline.
    /// </summary>
    public bool Offline { get; set; }
  }
}
