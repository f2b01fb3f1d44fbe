using System.Diagnostics;

namespace EventSourceHelper
{
  /// <summary>
  /// Registers the event source given as the argument in the Application log. The program starts
  /// it elevated, since registering a source needs the rights of an administrator.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] _args)
    {
      if (!EventLog.SourceExists(_args[0]))
      {
        EventLog.CreateEventSource(_args[0], "Application");
      }

      return 0;
    }
  }
}
