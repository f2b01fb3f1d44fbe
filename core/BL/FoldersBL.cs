using System.IO;
using BLCommon;

namespace BL
{
  public class FoldersBL
  {
    /// <summary>
    /// The full path of the folder, ending with a separator.
    /// </summary>
    public static string FormatFolderPath(string _path)
    {
      return FileCommon.EndPathBySeparator(Path.GetFullPath(_path));
    }
  }
}
