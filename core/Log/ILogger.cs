/*
 * Logging sink: Info and Warn take text; Warn, Error and Fatal take exceptions.
 */
using System;

namespace Log
{
  public interface ILogger
  {
    void Info(string _message);

    void Warn(string _message);

    void Warn(Exception _exception);

    void Error(Exception _exception);

    void Fatal(Exception _exception);
  }
}
