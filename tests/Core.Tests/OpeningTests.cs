/*
 * Opens a patient's plan or series the way the viewer's open command does and checks what gets
 * loaded. PopulatedFramework writes the two test patients, scans them and returns the framework
 * with PID001's database id. Open finds the first object of the requested kind among that
 * patient's objects, starts the matching asynchronous population and blocks on a
 * TaskCompletionSource that the populator's finished event completes. The tests then read the
 * loaded plan, dose, structure set and series, an isoline value, and the folder list a client
 * copies from its server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BL;
using BLCommon;
using DataModelAbstraction;
using DM;
using NewBL;
using Usuals;
using Xunit;

namespace Core.Tests
{
  public class OpeningTests
  {
    /// <summary>
    /// A framework populated from the two patients' files, and the first patient's id.
    /// </summary>
    internal static DataFramework PopulatedFramework(out long _patient)
    {
      string folder = TestSetup.NewFolder();
      TestDicom.WriteTwoPatients(folder);
      DataFramework framework = TestSetup.Populated(new TestSetup(folder));
      // Ascending ID puts PID001 first, so _patient is DOE JOHN's database id.
      _patient = framework.GetPatientProvider(null, new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).PatientsRange(0, 1)[0].DbID;
      return framework;
    }

    /// <summary>
    /// Opens the patient's plan, or the series of the kind, as OpenPatientDataCommand does.
    /// </summary>
    internal static IDataCommon Open(DataFramework _framework, long _patient, string _kind)
    {
      // The second argument tells the populator whether a database backs the framework.
      var populator = new PartialDataModelPopulatorSupport(_framework, _framework.DatabaseBL != null, _framework.ObjectQueries, _framework.GetDataModelAbstraction());
      var opened = new TaskCompletionSource<IDataCommon>();
      // Subscribed before the population starts, so the finished event is caught even if it is
      // raised at once.
      populator.OpenableDataInitializationFinished += (sender, e) =>
      {
        Assert.Same(populator, sender);
        opened.SetResult(e.ObjectAdded);
      };
      long id = _framework.ObjectQueries.GetPatientObjects(_patient).First(o => o.Kind == _kind).DbID;

      // "Plan" opens the plan with its related objects; any other kind is opened as a series of
      // this patient.
      if (_kind == "Plan")
      {
        populator.StartPopulatePlanRelatedObjectsAsync(id, _framework.PlanBL);
      }
      else
      {
        populator.StartPopulateSeriesObjectsAsync(_patient, id, _framework.SeriesBL);
      }

      // The ten-second limit turns a population that never finishes into a failure instead of a
      // hang.
      Assert.True(opened.Task.Wait(10000));
      return opened.Task.Result;
    }

    [Fact]
    public void OpeningAPlanLoadsItsSeriesDoseAndStructureSet()
    {
      DataFramework framework = PopulatedFramework(out long patient);

      var plan = Open(framework, patient, "Plan") as IPlan;

      Assert.Equal("Prostate 78Gy", plan.Name);
      // Slice positions come from index times 2.5 mm in WriteSlice.
      Assert.Equal(new[] { 0, 2.5, 5 }, plan.Series.Images.Select(image => image.Position[2]));
      // Worked value: 1.1 Gy is the voxel in frame 1, row 1, column 0, raw 100 + 10 = 110 times
      // the 0.01 scaling; with 4 mm pixel spacing from the origin and frames 2.5 mm apart it lies
      // at 0, 4, 2.5.
      Assert.Equal(1.1, plan.Doses.Single().GetDoseAt(0, 4, 2.5).Value, 6);
      // Columns sit at 0 and 4 mm, so 9 falls outside the grid and no dose is returned.
      Assert.Null(plan.Doses.Single().GetDoseAt(9, 0, 0));
      Assert.Equal(new[] { "PTV" }, plan.StructureSet.ROIs.Select(roi => roi.Name));

      // Contours come from a separate call after opening; the one contour lies in the plane at 2.5
      // mm.
      framework.PopulateAdditionalData(plan.StructureSet).Wait();
      Assert.Equal(new[] { 2.5 }, plan.StructureSet.ROIs[0].SliceContours.Keys);
    }

    [Fact]
    public void OpeningASeriesLoadsItsSlices()
    {
      DataFramework framework = PopulatedFramework(out long patient);

      var series = Open(framework, patient, "Series") as ISeries;

      Assert.Equal("CT", series.Modality);
      // SeriesNumber 2 is parsed from the IS string WriteSlice writes.
      Assert.Equal(2, series.SeriesNumber);
      Assert.Equal(3, series.Images.Count);
    }

    [Fact]
    public void AnAcceptedIsolineValueIsStoredOnTheIsolineOfThePlanUnits()
    {
      DataFramework framework = PopulatedFramework(out long patient);
      var plan = Open(framework, patient, "Plan") as IPlan;
      IIsolineDM isoline = framework.IsolineSetupDMFactory.CreateIsolineDM();
      // The isoline is added to the setup before SetIsolineValue, and the value 50 is read back
      // through the setup's list.
      framework.IsolineSetupDM.AddIsoline(isoline);

      (framework.PlanDBL as IIsolineBL).SetIsolineValue(50, isoline, framework.IsolineSetupDM);

      // The plan's units come from the dose's DoseUnits element; a null plan gives null instead of
      // an error.
      Assert.Equal(DoseUnits.GY, framework.PlanDBL.GetPlanDoseUnits(plan));
      Assert.Null(framework.PlanDBL.GetPlanDoseUnits(null));
      Assert.Equal(50, framework.IsolineSetupDM.Isolines.Single().Value);
    }

    [Fact]
    public void AClientTakesTheFoldersItsServerShares()
    {
      string database_folder = TestSetup.NewFolder();
      var server_setup = new TestSetup("/data/ct", "/data/plans");
      var server = new DataFramework(server_setup, new List<string>(), null);
      server.UseDatabase(database_folder);
      // The server publishes its setup's two folders through the database that the client then
      // opens.
      server.FoldersBL.SynchronizeConfigurations(true);

      var client_setup = new TestSetup { IsServer = false };
      var client = new DataFramework(client_setup, new List<string>(), null);
      client.UseDatabase(database_folder);
      // The client copies the shared list into its own setup: the same paths, two folders, each
      // with LockedState 1.
      client.FoldersBL.UpdateClientConfiguration();

      Assert.Equal(server.SetupBL.GetFoldersToWatch().PathList, client.SetupBL.GetFoldersToWatch().PathList);
      Assert.Equal(2, client_setup.Folders.Count);
      Assert.All(client_setup.Folders, folder => Assert.Equal(1, folder.LockedState));

      // A folder removed from the server's setup is no longer shared.
      server_setup.Folders.RemoveAt(0);
      // Synchronizing again after the removal leaves only the remaining folder in the server's
      // list.
      server.FoldersBL.SynchronizeConfigurations(false);
      Assert.Equal(new[] { server_setup.Folders[0].Path }, server.SetupBL.GetFoldersToWatch().PathList);
    }
  }
}
