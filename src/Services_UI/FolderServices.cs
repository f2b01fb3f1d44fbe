/*
 * This wraps the Windows Forms folder browser behind ISelectFolder and returns the chosen path, or
 * null unless the dialog ends with OK.
 */
using System.Windows.Forms;
using VM.Services_UI;

namespace Telvivel.Services_UI
{
    /// <summary>
    /// The folder dialog.
    /// </summary>
    public class FolderServices : ISelectFolder
    {
        public string SelectFolder(string _initial_folder)
        {
            // A null starting folder is passed as an empty path.
            using (var dialog = new FolderBrowserDialog { SelectedPath = _initial_folder ?? string.Empty })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
