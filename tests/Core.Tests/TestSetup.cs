/*
 * An in-memory ISetup for tests: tests set the public fields directly, and the interface getters
 * and setters read and write those same fields. The static helpers create a unique temporary
 * folder, build a DataFramework on a setup, and block until its scan ends. Populated calls
 * InitializeFoldersSetup before Scan, so the scan walks the folders the setup reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BL;
using BLCommon;

namespace Core.Tests
{
  /// <summary>
  /// Settings held in memory, in place of the registry.
  /// </summary>
  internal class TestSetup : ISetup
  {
    public List<FolderInfo> Folders = new List<FolderInfo>();
    public bool IsServer = true;
    public string ConnectionString;
    public int DoseDrawing = 1;
    public bool ROIsVisible = true;
    public bool DoNotShowDbProblemWindow;

    public TestSetup(params string[] _folders)
    {
      foreach (string folder in _folders)
      {
        // Name is what follows the last separator, so a folder passed with a trailing separator
        // gets an empty Name; Path goes through FileCommon.EndPathBySeparator.
        Folders.Add(new FolderInfo { Name = Path.GetFileName(folder), Path = FileCommon.EndPathBySeparator(folder) });
      }
    }

    public string LastExportFolder { get; set; } = string.Empty;

    public int GetFoldersToWatch(out IList<FolderInfo> _folders)
    {
      // The list is copied, so a caller that changes the returned list leaves Folders as it was.
      _folders = new List<FolderInfo>(Folders);
      return 0;
    }

    public int SetFoldersToWatch(List<FolderInfo> _folders)
    {
      // The list is copied here too, so later changes to the caller's list do not reach Folders.
      Folders = new List<FolderInfo>(_folders);
      return 0;
    }

    public int GetDoseDrawing() => DoseDrawing;
    public void SetDoseDrawing(int _dose_drawing) => DoseDrawing = _dose_drawing;
    public bool GetROIsVisible() => ROIsVisible;
    public void SetROIsVisible(bool _is_visible) => ROIsVisible = _is_visible;
    public bool GetIsServer() => IsServer;
    public string GetDbName() => "test_db";
    public string GetDbConnectionString() => ConnectionString;
    public bool GetDoNotShowDbProblemWindow() => DoNotShowDbProblemWindow;
    public void SetDoNotShowDbProblemWindow(bool _do_not_show) => DoNotShowDbProblemWindow = _do_not_show;

    /// <summary>
    /// A fresh temporary folder.
    /// </summary>
    public static string NewFolder()
    {
      // Each call adds a new Guid in the "N" format (32 hex digits, no hyphens) under a shared
      // subfolder of the temp path, so tests never share a folder.
      string folder = Path.Combine(Path.GetTempPath(), "telvivel-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// A framework built as the program builds it, scanned to the end.
    /// </summary>
    public static DataFramework Populated(ISetup _setup, List<string> _predefined = null)
    {
      // A null predefined list becomes an empty one before it reaches the framework.
      var framework = new DataFramework(_setup, _predefined ?? new List<string>(), null);
      framework.InitializeFoldersSetup();
      Scan(framework);
      return framework;
    }

    /// <summary>
    /// Scans the folders to watch and waits for the end of the scan.
    /// </summary>
    public static void Scan(DataFramework _framework)
    {
      var finished = new ManualResetEventSlim();
      EventHandler<EventArgs> handler = (sender, e) => finished.Set();
      // The handler is attached before PopulateDataModel, so a finish raised during or right after
      // that call still sets the event.
      _framework.ConfiguredSourceParsingFinished += handler;
      _framework.PopulateDataModel();
      // The wait is 20000 ms, that is 20 seconds; Wait returns false if the event was not set by
      // then.
      bool done = finished.Wait(20000);
      // The handler is detached whether or not the scan finished, so a later scan of the same
      // framework cannot set this event.
      _framework.ConfiguredSourceParsingFinished -= handler;
      if (!done)
      {
        throw new TimeoutException("The scan did not finish");
      }
    }
  }
}
