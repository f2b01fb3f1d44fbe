using System.ComponentModel;

namespace BL
{
  public interface IDataFramework : INotifyPropertyChanged
  {
    /// <summary>
    /// True while a running scan is being stopped.
    /// </summary>
    bool IsStopping { get; }

    /// <summary>
    /// True while the database is being reset.
    /// </summary>
    bool IsResetting { get; }

    ISetupBL SetupBL { get; }
  }
}
