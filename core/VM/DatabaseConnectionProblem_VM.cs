namespace VM
{
  /// <summary>
  /// What the database problem dialog shows.
  /// </summary>
  public class DatabaseConnectionProblem_VM
  {
    public string DatabasePath { get; set; }

    public string Message { get; set; }

    public bool DoNotShowAgain { get; set; }
  }
}
