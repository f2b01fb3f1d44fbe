/*
 * The program's stored settings: the folders to watch, the export folder, dose drawing mode, ROI
 * visibility, server and database settings, and whether the database problem window is shown. The
 * folder list calls return an int code rather than throwing.
 */
using System.Collections.Generic;

namespace BLCommon
{
  /// <summary>
  /// The program's settings (RegistrySetup's public members).
  /// </summary>
  public interface ISetup
  {
    string LastExportFolder { get; set; }

    int GetFoldersToWatch(out IList<FolderInfo> _folders);

    int SetFoldersToWatch(List<FolderInfo> _folders);

    int GetDoseDrawing();

    void SetDoseDrawing(int _dose_drawing);

    bool GetROIsVisible();

    void SetROIsVisible(bool _is_visible);

    bool GetIsServer();

    string GetDbName();

    string GetDbConnectionString();

    bool GetDoNotShowDbProblemWindow();

    void SetDoNotShowDbProblemWindow(bool _can_show);
  }
}
