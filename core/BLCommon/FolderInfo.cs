using System;

namespace BLCommon
{
  /// <summary>
  /// A folder to watch, as stored in the settings and in the database.
  /// </summary>
  public class FolderInfo
  {
    public string Name { get; set; }

    public string Path { get; set; }

    public int LockedState { get; set; }

    public DateTime? LockedSince { get; set; }
  }
}
