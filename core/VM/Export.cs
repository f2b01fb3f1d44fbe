using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BLCommon;
using NewBL;
using VM.Services_UI;

namespace VM
{
  /// <summary>
  /// Exports the files of the selection into a folder the user chooses.
  /// </summary>
  public class Export
  {
    private readonly ISelectionManager mSelectionManager;

    public Export(ISelectionManager _selection_manager)
    {
      mSelectionManager = _selection_manager;
    }

    /// <summary>
    /// The copy runs in the background while the action is in progress.
    /// </summary>
    public Task Execute(ISelectFolder _folder_services, string _initial_folder, string _name_not_available, out string _chosen_folder,
      IExportDBL _export_dbl, INewBL_Export _export_bl, IAction _export_action)
    {
      _chosen_folder = _folder_services.SelectFolder(_initial_folder);
      string folder = _chosen_folder;
      if (folder == null)
      {
        return Task.CompletedTask;
      }

      List<SelectionItem> selected = mSelectionManager.SelectedItems.ToList();
      if (_export_action != null)
      {
        _export_action.TaskInProgress = true;
      }

      return Task.Run(() =>
      {
        try
        {
          // A patient, or all its data, is exported whole.
          var files = selected.SelectMany(item => _export_dbl.GetFiles(item.PatientID,
            item.NodeType == NodeType.Patient || item.NodeType == NodeType.AllData ? (long?)null : item.DbID)).Distinct();
          _export_bl.Export(files, folder, _name_not_available);
        }
        catch (System.Exception ex)
        {
          Log.LogManager.GetLogger().Error(ex);
        }
        finally
        {
          if (_export_action != null)
          {
            _export_action.TaskInProgress = false;
          }
        }
      });
    }
  }
}
