using System.Collections.Generic;

namespace BLCommon
{
  /// <summary>
  /// The program's settings (RegistrySetup's public members).
  /// </summary>
  public interface ISetup
  {
    int FolderRefreshTimeout { get; set; }

    string LastExportFolder { get; set; }

    string Version { get; }

    int GetFoldersToWatch(out IList<FolderInfo> _folders);

    IReadOnlyList<FolderInfo> GetFoldersToWatch(IRegistryKey _key);

    int SetFoldersToWatch(List<FolderInfo> _folders);

    void SetFoldersToWatch(IRegistryKey _key, List<FolderInfo> _folders);

    int GetWindowLeft(string _window_name);

    int GetWindowTop(string _window_name);

    int GetWindowHeight(string _window_name);

    int GetWindowWidth(string _window_name);

    bool GetWindowMaximized(string _window_name);

    void SetWindowLeft(string _window_name, int _left);

    void SetWindowTop(string _window_name, int _top);

    void SetWindowHeight(string _window_name, int _height);

    void SetWindowWidth(string _window_name, int _width);

    void SetWindowMaximized(string _window_name, bool _is_maximized);

    int GetDoseDrawing();

    void SetDoseDrawing(int _dose_drawing);

    bool GetROIsVisible();

    void SetROIsVisible(bool _is_visible);

    bool GetIsServer();

    void SetIsServer(bool _is_server);

    string GetDbSrvrInstanceName();

    string GetDbSrvrName();

    string GetDbName();

    string GetDbConnectionString();

    bool GetDoNotShowDbProblemWindow();

    void SetDoNotShowDbProblemWindow(bool _can_show);

    int GetSourcesParallelMax();

    int GetFilesParallelDivider10();

    bool GetUseAdditionalAbsoluteYAxis();
  }
}
