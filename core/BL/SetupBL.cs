/*
 * Wraps the setup for the rest of the program: most getters and setters pass straight through to
 * it, while the folders to watch and the database-disabled flag are kept here. Predefined folders
 * take precedence over those loaded from the setup, and each GetFoldersToWatch result is a copy
 * taken at call time.
 */
using System.Collections.Generic;
using System.Linq;
using BLCommon;

namespace BL
{
  public class SetupBL : ISetupBL
  {
    private readonly ISetup mSetup;
    /// <summary>
    /// Replaced as a whole by LoadFoldersToWatch and SetFoldersToWatch, and used only while no
    /// predefined folder is set.
    /// </summary>
    private List<FolderInfo> mFoldersToWatch = new List<FolderInfo>();
    private List<FolderInfo> mPredefinedFolders = new List<FolderInfo>();
    private bool mDatabaseDisabled;

    public SetupBL(ISetup _setup)
    {
      mSetup = _setup;
    }

    public bool IsPredefinedFolderToWatch()
    {
      return mPredefinedFolders.Count > 0;
    }

    /// <summary>
    /// The predefined folders when there are any, else the folders loaded from the setup.
    /// </summary>
    public IFolders GetFoldersToWatch()
    {
      return new FoldersToWatch(IsPredefinedFolderToWatch() ? mPredefinedFolders : mFoldersToWatch);
    }

    public void SetPredefinedFoldersToWatch(IEnumerable<string> _folders)
    {
      // Each path serves as both name and path; an empty sequence turns predefined watching off
      // again.
      mPredefinedFolders = _folders.Select(path => new FolderInfo { Name = path, Path = path }).ToList();
    }

    /// <summary>
    /// The folders to watch that the setup holds now.
    /// </summary>
    public void LoadFoldersToWatch()
    {
      mSetup.GetFoldersToWatch(out IList<FolderInfo> folders);
      // A setup that returns null gives an empty list.
      SetFoldersToWatch(folders ?? new List<FolderInfo>());
    }

    public void SetFoldersToWatch(IEnumerable<FolderInfo> _folders)
    {
      mFoldersToWatch = _folders.ToList();
    }

    public bool IsDatabaseDisabled()
    {
      return mDatabaseDisabled;
    }

    public void DisableDatabase()
    {
      // Nothing in this class clears the flag again.
      mDatabaseDisabled = true;
    }

    public bool DbConnectionStringDefined()
    {
      // Read from the setup on each call, so a changed connection string takes effect at once.
      return !string.IsNullOrEmpty(mSetup.GetDbConnectionString());
    }

    public bool GetIsServer()
    {
      return mSetup.GetIsServer();
    }

    public bool GetDoNotShowDbProblemWindow()
    {
      return mSetup.GetDoNotShowDbProblemWindow();
    }

    public void SetDoNotShowDbProblemWindow(bool _do_not_show)
    {
      mSetup.SetDoNotShowDbProblemWindow(_do_not_show);
    }

    public int GetDoseDrawing()
    {
      return mSetup.GetDoseDrawing();
    }

    public void SetDoseDrawing(int _dose_drawing)
    {
      mSetup.SetDoseDrawing(_dose_drawing);
    }

    public bool GetROIsVisible()
    {
      return mSetup.GetROIsVisible();
    }

    public void SetROIsVisible(bool _is_visible)
    {
      mSetup.SetROIsVisible(_is_visible);
    }

    private class FoldersToWatch : IFolders
    {
      public FoldersToWatch(List<FolderInfo> _folders)
      {
        // The list is copied, so an IFolders already handed out keeps the folders it was built
        // with.
        Folders = _folders.ToList();
      }

      public int Count
      {
        get { return Folders.Count(); }
      }

      public IEnumerable<FolderInfo> Folders { get; }

      public IEnumerable<string> PathList
      {
        get { return Folders.Select(folder => folder.Path); }
      }
    }
  }
}
