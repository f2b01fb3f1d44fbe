/*
 * Builds the gallery view model from a populated framework as the application does, then checks
 * the patient list, the paged virtual list and its filter, selection, export to a chosen folder,
 * the splash page navigation and the licence wizard. VirtualList repeats the control's wiring: a
 * PatientProvider built from the gallery's parsed filter words feeds the count and page callbacks
 * of an asynchronous virtualizing collection, and the helper blocks until the count and first page
 * have arrived. Sharing the Dispatching collection makes xUnit run these tests one after another
 * with the other classes in it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using BL;
using DataVirtualization;
using VM;
using VM.NewViewModel;
using VM.Services_UI;
using Xunit;

namespace Core.Tests
{
  [Collection("Dispatching")]
  public class GalleryTests
  {
    /// <summary>
    /// The gallery as App builds it.
    /// </summary>
    private static GalleryViewModel Gallery(DataFramework _framework)
    {
      return new GalleryViewModel(_framework.SetupBL, _framework.DataModel, _framework.BLClassFactory, _framework.PatientDBL,
        _framework.DatedBL, _framework.PlanDBL, _framework.SeriesDBL, _framework.NodeBL);
    }

    /// <summary>
    /// The patients list as the gallery control builds it, read to the end.
    /// </summary>
    private static PatientVM[] VirtualList(DataFramework _framework, GalleryViewModel _gallery, VM.PatientSortRule _rule, VM.SortDirection _direction)
    {
      // ID stays ID and every other rule becomes Alphabetic; Ascending stays Ascending and
      // anything else becomes Descending. The filter words are read now, so the list reflects the
      // filter set before this call.
      var provider = _framework.GetPatientProvider(_gallery.VisibilityManager.ParsedFilterWords.AsQueryable(),
        new DataModelAbstraction.PatientSortRule(_rule == VM.PatientSortRule.ID ? DataModelAbstraction.PatientSortProperty.ID : DataModelAbstraction.PatientSortProperty.Alphabetic,
          _direction == VM.SortDirection.Ascending ? DataModelAbstraction.SortDirection.Ascending : DataModelAbstraction.SortDirection.Descending));
      VirtualizingCollection<PatientVM> list = new AsyncVirtualizingCollection<PatientVM>(
        new PatientItemsProvider(_framework.PatientDBL, _framework.PatientBL, _framework.PlanBL, _framework.SeriesBL, _gallery.SelectionManager)
        {
          GetCount = provider.Count,
          GetFetchRange = provider.PatientsRange,
        }, 70, 10000);
      // Set on the gallery as the control does, before any item is read.
      _gallery.PatientsVirtualList = list;

      // An AutoResetEvent stays signalled after Set, so a change raised before WaitOne is not
      // lost.
      var changed = new AutoResetEvent(false);
      ((INotifyCollectionChanged)list).CollectionChanged += (sender, e) => changed.Set();
      // The count arrives asynchronously: wait for a first change while it is still zero, then, if
      // the first item is still null, wait again for its page; each wait gives up after five
      // seconds, so an empty result only delays the test.
      if (list.Count == 0)
      {
        changed.WaitOne(5000);
      }
      if (list.Count > 0 && list[0] == null)
      {
        changed.WaitOne(5000);
      }
      return list.ToArray();
    }

    [Fact]
    public void TheGalleryListsAndFiltersThePatients()
    {
      DataFramework framework = OpeningTests.PopulatedFramework(out _);
      GalleryViewModel gallery = Gallery(framework);

      // PatientList holds both patients in no asserted order, hence the OrderBy before comparing.
      Assert.Equal(new[] { "PID001", "XY-77" }, gallery.PatientList.Select(p => p.ID).OrderBy(id => id));
      PatientVM[] patients = VirtualList(framework, gallery, VM.PatientSortRule.ID, VM.SortDirection.Descending);
      Assert.Equal(new[] { "XY-77", "PID001" }, patients.Select(p => p.ID));
      // In descending ID order patients[1] is PID001, the patient with the one plan.
      Assert.Equal("Prostate 78Gy", patients[1].Plans.Single().Name);
      Assert.Equal(3, gallery.PatientObjects.Count);

      var changes = 0;
      gallery.VisibilityManager.FilterTextChanged += (sender, e) => changes++;
      // Every word must occur in the name or the ID: "h" is in both names, "xy" only in XY-77's ID.
      Assert.True(gallery.VisibilityManager.SetFilterText("  h xy "));
      // The padded text changes the filter once, raising FilterTextChanged a single time.
      Assert.Equal(1, changes);
      // The filter acts twice, in the query through ParsedFilterWords and in memory through
      // PatientFilter, and both must keep only XY-77.
      Assert.Equal(new[] { "XY-77" }, VirtualList(framework, gallery, VM.PatientSortRule.Alphabetic, VM.SortDirection.Ascending).Select(p => p.ID));
      Assert.Equal(new[] { "XY-77" }, gallery.PatientList.Where(gallery.VisibilityManager.PatientFilter).Select(p => p.ID));
      Assert.False(gallery.VisibilityManager.SetFilterText(""));
    }

    [Fact]
    public void SelectionTogglesSelectsAllAndClears()
    {
      DataFramework framework = OpeningTests.PopulatedFramework(out long patient);
      GalleryViewModel gallery = Gallery(framework);
      PatientVM shown = VirtualList(framework, gallery, VM.PatientSortRule.ID, VM.SortDirection.Ascending)[0];
      ISelectionManager selection = gallery.SelectionManager;
      var changed = new List<string>();
      selection.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

      // Selecting one of the two patients leaves AllSelected null, neither all nor none, and marks
      // the item already shown in the virtual list, PID001 being first in ascending ID order.
      selection.SelectionToggle(new SelectionItem(patient, NodeType.Patient, patient));
      Assert.Null(selection.AllSelected);
      Assert.True(selection.IsAnySelection);
      Assert.True(shown.IsSelected);
      Assert.Contains("IsAnySelection", changed);

      // SelectAll over the gallery's list turns AllSelected true and marks every patient.
      selection.SelectAll(true, gallery.PatientList);
      Assert.True(selection.AllSelected);
      Assert.All(gallery.PatientList, p => Assert.True(p.IsSelected));

      // Toggling one patient off first shows that SelectAll(false) clears a partial selection as
      // well.
      selection.SelectionToggle(gallery.PatientList[1]);
      selection.SelectAll(false, gallery.PatientList);
      Assert.False(selection.AllSelected);
      Assert.False(selection.IsAnySelection);
      Assert.False(shown.IsSelected);
    }

    /// <summary>
    /// Records the folder it was offered and returns Folder; a null Folder makes Export report no
    /// chosen folder.
    /// </summary>
    private class FixedFolder : ISelectFolder
    {
      public string Initial;
      public string Folder;

      public string SelectFolder(string _initial_folder)
      {
        Initial = _initial_folder;
        return Folder;
      }
    }

    [Fact]
    public void ExportCopiesTheSelectionIntoTheChosenFolder()
    {
      DataFramework framework = OpeningTests.PopulatedFramework(out long patient);
      GalleryViewModel gallery = Gallery(framework);
      // The first object of kind Series is PID001's CT series of three slices.
      long series = framework.ObjectQueries.GetPatientObjects(patient).First(o => o.Kind == "Series").DbID;
      gallery.SelectionManager.SelectionToggle(new SelectionItem(series, NodeType.Series, patient));
      var folders = new FixedFolder { Folder = TestSetup.NewFolder() };
      var action = InformationContainer.CreateExportAction();

      // Export offers "last" as the starting folder and hands back the folder chosen; waiting on
      // the task lets the asserts see the finished copy.
      new Export(gallery.SelectionManager).Execute(folders, "last", "N/A", out string chosen, framework.ExportDBL, framework.ExportBL, action).Wait();

      Assert.Equal("last", folders.Initial);
      Assert.Equal(folders.Folder, chosen);
      Assert.False(action.TaskInProgress);
      // The three CT slices land in a subfolder named after the patient as listed, DOE JOHN.
      Assert.Equal(3, Directory.GetFiles(Path.Combine(chosen, "DOE JOHN")).Length);

      // With no folder chosen, Export sets chosen to null; the task is not awaited, since the
      // assert looks only at the out value.
      folders.Folder = null;
      new Export(gallery.SelectionManager).Execute(folders, chosen, "N/A", out chosen, framework.ExportDBL, framework.ExportBL, action);
      Assert.Null(chosen);
    }

    [Fact]
    public void SplashPagesEnableNavigationOnlyWhereThereIsAPage()
    {
      var splash = new SplashScreen_VM(new DM.SetupDM());
      var changed = new List<string>();
      splash.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

      // With three pages the first becomes current, so only forward navigation is enabled and
      // HasNextPage is announced.
      splash.ApplyPages(new List<object> { "about", "settings", "search" });
      Assert.Equal("about", splash.CurrentPage);
      Assert.False(splash.HasPreviousPage);
      Assert.True(splash.HasNextPage);
      Assert.Contains("HasNextPage", changed);

      Assert.Equal("settings", splash.NextPage());
      Assert.Equal("search", splash.NextPage());
      Assert.False(splash.HasNextPage);
      // Past the last page NextPage returns null and the current page stays the last one, since
      // PreviousPage then goes back to settings.
      Assert.Null(splash.NextPage());
      Assert.Equal("settings", splash.PreviousPage());
      Assert.True(splash.HasPreviousPage);
    }

    [Fact]
    public void TheWizardStaysUnlicensed()
    {
      var framework = new DataFramework(new TestSetup(), new List<string>(), null);
      ILicenseWizard_VM wizard = new LicenseWizard_VM(framework.SetupDM, framework.LicenseBL);

      // The entered key is kept as ActivationKey even though validation fails.
      wizard.ValidateLicense("AAAA-BBBB");
      Assert.False(wizard.IsLicenseValid);
      Assert.Equal("AAAA-BBBB", wizard.ActivationKey);

      // After both the key and the computer key are set, neither the wizard nor LicenseBL reports
      // a valid licence.
      wizard.SetAndValidateLicense("AAAA-BBBB", "COMPUTER-1");
      Assert.False(wizard.IsLicenseValid);
      Assert.False(framework.LicenseBL.IsLicenseValid(framework.SetupDM));
    }
  }
}
