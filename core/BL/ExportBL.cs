/*
 * Copies each file into a subfolder of _folder named after its patient, creating the subfolder as
 * needed, and returns how many files it copied.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NewBL;

namespace BL
{
  public class ExportBL : INewBL_Export
  {
    public int Export(IEnumerable<(string PatientName, string Path)> _files, string _folder, string _name_not_available)
    {
      int copied = 0;
      char[] invalid = Path.GetInvalidFileNameChars();

      foreach ((string patient_name, string path) in _files)
      {
        string name = string.IsNullOrWhiteSpace(patient_name) ? _name_not_available : patient_name;
        // Characters invalid in file names become underscores, so A/B gives A_B; a blank name uses
        // _name_not_available instead.
        string patient_folder = Path.Combine(_folder, new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()));
        Directory.CreateDirectory(patient_folder);
        // An existing file of the same name is overwritten, and an exception ends the loop and
        // propagates.
        File.Copy(path, Path.Combine(patient_folder, Path.GetFileName(path)), true);
        copied++;
      }

      return copied;
    }
  }
}
