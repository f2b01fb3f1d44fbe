namespace VM.Services_UI
{
  public interface ISelectFolder
  {
    /// <summary>
    /// The folder the user chose, starting at the given one; null when cancelled.
    /// </summary>
    string SelectFolder(string _initial_folder);
  }
}
