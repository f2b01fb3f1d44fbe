using System.Collections.Generic;
using BLCommon;

namespace BL
{
  /// <summary>
  /// The folders to watch.
  /// </summary>
  public interface IFolders
  {
    int Count { get; }

    IEnumerable<FolderInfo> Folders { get; }

    IEnumerable<string> PathList { get; }
  }

  /// <summary>
  /// The settings as the program's parts use them.
  /// </summary>
  public interface ISetupBL
  {
    /// <summary>
    /// True when the program scans folders given on its command line.
    /// </summary>
    bool IsPredefinedFolderToWatch();

    bool IsDatabaseDisabled();

    bool GetIsServer();

    void SetDoseDrawing(int _dose_drawing);

    void SetROIsVisible(bool _is_visible);
  }
}
