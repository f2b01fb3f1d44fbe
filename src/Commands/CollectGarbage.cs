/*
 * Implements an always-enabled command that forces a full garbage collection and then writes one
 * log entry with the process working set and the InstanceCount value read from each listed type,
 * so memory use can be checked on demand.
 */
using Log;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Telvivel.Commands
{
  public class CollectGarbage : ICommand
  {

    #region ICommand Members

    public bool CanExecute(object parameter)
    {
      return true;
    }

    /// <summary>
    /// The empty accessors drop every subscriber; because CanExecute is constant, there is never a
    /// change to report.
    /// </summary>
    public event EventHandler CanExecuteChanged { add { } remove { } }

    public void Execute(object parameter)
    {
      // The second Collect is needed because objects whose finalizers run after the first pass can
      // only be reclaimed afterwards, so the figures logged below reflect memory after both
      // passes.
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();

      // In bytes. Example: 157286400 is logged as 150MB.
      var workingSetBytes = Process.GetCurrentProcess().WorkingSet64;

      // The numbered labels are plain text, so adding a type to the list means renumbering by
      // hand; each count is read when the message is built.
      LogManager.GetLogger().Info("Garbage collecting.\n" +
        "--- Memory\n" +
        "Working set: " + Math.Round(workingSetBytes / (1024.0 * 1024.0), 2) + "MB" +
        " (" + workingSetBytes + ")\n" +
        "--- Instances\n" +
        "(1)  DM.ApplicationSetup: " + DM.ApplicationSetup.InstanceCount + "\n" +
        "(2)  DM.Beam: " + DM.Beam.InstanceCount + "\n" +
        "(3)  DM.Dose: " + DM.Dose.InstanceCount + "\n" +
        "(4)  DM.FrameOfReference: " + DM.FrameOfReference.InstanceCount + "\n" +
        "(5)  DM.Image: " + DM.Image.InstanceCount + "\n" +
        "(6)  DM.Patient: " + DM.Patient.InstanceCount + "\n" +
        "(7)  DM.Plan: " + DM.Plan.InstanceCount + "\n" +
        "(8)  DM.RTImage: " + DM.RTImage.InstanceCount + "\n" +
        "(9)  DM.Series: " + DM.Series.InstanceCount + "\n" +
        "(10) DM.StructureSet: " + DM.StructureSet.InstanceCount + "\n" +
        "(11) BL.RoiUpdater: " + BL.RoiUpdater.InstanceCount + "\n" +
        "(12) BL.DVHUpdater: " + BL.DVHUpdater.InstanceCount + "\n" +
        "(13) BL.RoiCalculationServices: " + BL.RoiCalculationServices.InstanceCount + "\n" +
        "(14) DM.DataModel: " + DM.DataModel.InstanceCount);
    }

    #endregion
  }
}
