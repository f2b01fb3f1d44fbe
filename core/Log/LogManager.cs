using System;
using System.Diagnostics;

namespace Log
{
  public static class LogManager
  {
    private static readonly ILogger mLogger = new EventLogLogger();

    /// <summary>
    /// The one logger of the program.
    /// </summary>
    public static ILogger GetLogger()
    {
      return mLogger;
    }

    /// <summary>
    /// Writes to the Application event log under the source the program registers at start.
    /// Where no event log can be written, the entry goes to Trace. It never throws.
    /// </summary>
    private class EventLogLogger : ILogger
    {
      private const string mSource = "RTmedes";

      public void Info(string _message)
      {
        Write(_message, EventLogEntryType.Information);
      }

      public void Warn(string _message)
      {
        Write(_message, EventLogEntryType.Warning);
      }

      public void Warn(Exception _exception)
      {
        Write(_exception?.ToString(), EventLogEntryType.Warning);
      }

      public void Error(Exception _exception)
      {
        Write(_exception?.ToString(), EventLogEntryType.Error);
      }

      public void Fatal(Exception _exception)
      {
        Write("FATAL: " + _exception, EventLogEntryType.Error);
      }

      private static void Write(string _message, EventLogEntryType _type)
      {
        try
        {
          EventLog.WriteEntry(mSource, _message ?? string.Empty, _type);
        }
        catch (Exception)
        {
          try
          {
            Trace.WriteLine(_type + ": " + _message, mSource);
          }
          catch (Exception)
          {
          }
        }
      }
    }
  }
}
