using System.IO;

namespace BLCommon
{
  public static class FileCommon
  {
    /// <summary>
    /// The path ending with a directory separator; null and empty paths are returned unchanged.
    /// </summary>
    public static string EndPathBySeparator(string _path)
    {
      if (string.IsNullOrEmpty(_path))
      {
        return _path;
      }

      char last = _path[_path.Length - 1];
      if (last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar)
      {
        return _path;
      }

      return _path + Path.DirectorySeparatorChar;
    }
  }
}
