using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BLCommon;

namespace BL
{
  public interface IFoldersBL
  {
    /// <summary>
    /// A server shares its folders to watch through the database and watches every shared one.
    /// </summary>
    void SynchronizeConfigurations(bool _can_be_locked);

    /// <summary>
    /// A client takes the folders its server shares into its own setup.
    /// </summary>
    void UpdateClientConfiguration();
  }

  public class FoldersBL : IFoldersBL
  {
    private readonly ISetup mSetup;
    private readonly SetupBL mSetupBL;
    private readonly DatabaseBL mStore;

    public FoldersBL(ISetup _setup, SetupBL _setup_bl, DatabaseBL _store)
    {
      mSetup = _setup;
      mSetupBL = _setup_bl;
      mStore = _store;
    }

    /// <summary>
    /// The full path of the folder, ending with a separator.
    /// </summary>
    public static string FormatFolderPath(string _path)
    {
      return FileCommon.EndPathBySeparator(Path.GetFullPath(_path));
    }

    /// <summary>
    /// On start a server locks the folders it shares; a later synchronization releases them.
    /// </summary>
    public void SynchronizeConfigurations(bool _can_be_locked)
    {
      mSetup.GetFoldersToWatch(out IList<FolderInfo> folders);
      mStore.SaveFolders((folders ?? new List<FolderInfo>()).Select(folder => new FolderInfo
      {
        Name = folder.Name,
        Path = folder.Path,
        LockedState = _can_be_locked ? 1 : 0,
        LockedSince = _can_be_locked ? DateTime.Now : (DateTime?)null,
      }));

      mSetupBL.SetFoldersToWatch(mStore.GetFolders());
    }

    public void UpdateClientConfiguration()
    {
      List<FolderInfo> folders = mStore.GetFolders();
      // The setup writes its folders only once it has read them.
      mSetup.GetFoldersToWatch(out IList<FolderInfo> _);
      mSetup.SetFoldersToWatch(folders);
      mSetupBL.SetFoldersToWatch(folders);
    }
  }
}
