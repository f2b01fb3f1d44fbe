/*
 * Drives DataFramework end to end on DICOM files written into fresh folders: scanning fills the
 * patient list, which a PatientProvider then counts and pages in a chosen sort order. The tests
 * call UseDatabase or DoNotUseDatabase, then InitializeFoldersSetup, then a scan, in that order.
 * They cover a server writing a database that a client reads, a user connection string overriding
 * the database folder, the in-memory mode, the scan mode limited to predefined folders, and folder
 * settings kept in a registry key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BL;
using BLCommon;
using DataModelAbstraction;
using DM;
using Telvivel;
using Xunit;

namespace Core.Tests
{
  public class DataFrameworkTests
  {
    /// <summary>
    /// Returns the IDs of at most the first ten patients, filtered by the given words (none when no
    /// words are passed) and sorted by the rule, so the expected arrays check only the order.
    /// </summary>
    private static string[] Ids(DataFramework _framework, PatientSortProperty _property, SortDirection _direction, params string[] _words)
    {
      PatientProvider provider = _framework.GetPatientProvider(_words.AsQueryable(), new PatientSortRule(_property, _direction));
      return provider.PatientsRange(0, 10).Select(p => p.ID).ToArray();
    }

    [Fact]
    public void PopulationListsThePatientsInEachSortOrder()
    {
      string folder = TestSetup.NewFolder();
      TestDicom.WriteTwoPatients(folder);
      // An empty predefined-folder list leaves the framework scanning the folder of its TestSetup;
      // ScanModeParsesOnlyThePredefinedFolders passes a non-empty list instead.
      var framework = new DataFramework(new TestSetup(folder), new List<string>(), null);
      framework.InitializeFoldersSetup();
      var added = new List<IPatientDMA>();
      int finished = 0;
      // Both handlers are attached before the scan, so every patient added and the single
      // end-of-parsing event are seen.
      framework.PatientBL.PatientAdded += (sender, e) => added.Add(e.ObjectAdded);
      framework.ConfiguredSourceParsingFinished += (sender, e) => finished++;

      TestSetup.Scan(framework);

      Assert.Equal(new[] { "DOE JOHN", "SMITH ANNA" }, added.Select(p => p.Name).OrderBy(n => n));
      Assert.Equal(1, finished);
      Assert.Equal(2, framework.GetPatientProvider(new string[0].AsQueryable(), new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).Count());
      // Worked orders: by name DOE JOHN sorts before SMITH ANNA; by ID descending XY-77 comes
      // before PID001; by time ascending XY-77 comes first because its slice carries the earlier
      // study date.
      Assert.Equal(new[] { "PID001", "XY-77" }, Ids(framework, PatientSortProperty.Alphabetic, SortDirection.Ascending));
      Assert.Equal(new[] { "XY-77", "PID001" }, Ids(framework, PatientSortProperty.ID, SortDirection.Descending));
      Assert.Equal(new[] { "XY-77", "PID001" }, Ids(framework, PatientSortProperty.Time, SortDirection.Ascending));
    }

    [Fact]
    public void OtherFilesAndUnsupportedSyntaxesAreSkipped()
    {
      string folder = TestSetup.NewFolder();
      File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a DICOM file");
      // This file has the usual structure but names another transfer syntax, and the text file has
      // no DICOM header; neither is expected to yield a patient.
      TestDicom.Write(Path.Combine(folder, "big.dcm"),
        TestDicom.Common(TestDicom.CT, "1.9", "BE1", "BIG^ENDIAN", "CT"), "1.2.840.10008.1.2.2");

      DataFramework framework = TestSetup.Populated(new TestSetup(folder));

      // A null filter is accepted in place of an empty word list.
      Assert.Equal(0, framework.GetPatientProvider(null, new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).Count());
    }

    [Fact]
    public void AClientListsWhatItsServerStored()
    {
      string folder = TestSetup.NewFolder();
      string database_folder = Path.Combine(TestSetup.NewFolder(), "publisher");
      TestDicom.WriteTwoPatients(folder);
      var server = new DataFramework(new TestSetup(folder), new List<string>(), null);
      server.UseDatabase(database_folder);
      server.InitializeFoldersSetup();
      TestSetup.Scan(server);
      // The server's scan must have written the database file before the client below can read it.
      Assert.True(File.Exists(server.GetFullDatabasePath()));

      // IsServer false makes this framework a client; it is never scanned, so both patients it
      // counts come from the server's database.
      var client = new DataFramework(new TestSetup(folder) { IsServer = false }, new List<string>(), null);
      client.UseDatabase(database_folder);
      Assert.Equal(2, client.GetPatientProvider(null, new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).Count());

      // A refresh builds a new framework, resets the database, then uses it.
      var refreshed = new DataFramework(new TestSetup(folder), new List<string>(), null);
      // With ResetDatabase called before UseDatabase, the same database folder is expected to list
      // no patients.
      refreshed.ResetDatabase();
      refreshed.UseDatabase(database_folder);
      Assert.Equal(0, refreshed.GetPatientProvider(null, new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).Count());
    }

    [Fact]
    public void AUserConnectionStringNamesTheDatabase()
    {
      string path = Path.Combine(TestSetup.NewFolder(), "user.sqlite");
      // No folder is given to TestSetup here, only a connection string naming a file in a fresh
      // folder.
      var framework = new DataFramework(new TestSetup { ConnectionString = "Data Source=" + path }, new List<string>(), null);

      Assert.True(framework.SetupBL.DbConnectionStringDefined());
      // The folder passed here is ignored: the connection string wins, GetFullDatabasePath returns
      // the whole connection string, and the file is created at its Data Source path.
      framework.UseDatabase(Path.Combine(TestSetup.NewFolder(), "unused"));
      Assert.Equal("Data Source=" + path, framework.GetFullDatabasePath());
      Assert.True(File.Exists(path));
      Assert.NotNull(framework.DatabaseBL);
    }

    [Fact]
    public void WithoutADatabaseThePopulationRunsInMemory()
    {
      string folder = TestSetup.NewFolder();
      TestDicom.WriteTwoPatients(folder);
      var framework = new DataFramework(new TestSetup(folder), new List<string>(), null);
      var changed = new List<string>();
      framework.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

      // Switching to memory raises exactly one PropertyChanged, for UnableToUseDatabase, and marks
      // the database as disabled in the setup.
      framework.DoNotUseDatabase();

      Assert.Equal(new[] { nameof(DataFramework.UnableToUseDatabase) }, changed);
      Assert.True(framework.UnableToUseDatabase);
      Assert.True(framework.SetupBL.IsDatabaseDisabled());
      // The same initialize-then-scan sequence still works without a database and finds both
      // patients.
      framework.InitializeFoldersSetup();
      TestSetup.Scan(framework);
      Assert.Equal(2, framework.GetPatientProvider(null, new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).Count());
    }

    [Fact]
    public void ScanModeParsesOnlyThePredefinedFolders()
    {
      string watched = TestSetup.NewFolder();
      string scanned = TestSetup.NewFolder();
      TestDicom.WriteTwoPatients(watched);
      TestDicom.WriteSlice(scanned, "SCAN1", "SCAN^ONLY", "1.2.5.1", 0);

      // The non-empty list makes the framework parse only the scanned folder, formatted as
      // FoldersBL expects; the asserts expect no DatabaseBL and only SCAN1, not the two patients
      // in the watched folder.
      DataFramework framework = TestSetup.Populated(new TestSetup(watched), new List<string> { FoldersBL.FormatFolderPath(scanned) });

      Assert.True(framework.SetupBL.IsPredefinedFolderToWatch());
      Assert.Null(framework.DatabaseBL);
      Assert.Equal(new[] { "SCAN1" }, Ids(framework, PatientSortProperty.ID, SortDirection.Ascending));
    }

    [Fact]
    public void SinglePlanIsFoundOnlyWhenThereIsExactlyOne()
    {
      string folder = TestSetup.NewFolder();
      TestDicom.WriteTwoPatients(folder);
      DataFramework framework = TestSetup.Populated(new TestSetup(folder));
      // The first patient by ascending ID is PID001, since "PID001" sorts before "XY-77", and it
      // owns the one plan WriteTwoPatients writes.
      long patient = framework.GetPatientProvider(null, new PatientSortRule(PatientSortProperty.ID, SortDirection.Ascending)).PatientsRange(0, 1)[0].DbID;

      Assert.NotNull(framework.PatientBL.GetSinglePlanAsync(patient).Result);

      // A second plan for PID001 with its own UID; after the rescan the patient has two plans, so
      // GetSinglePlanAsync is expected to return null.
      TestDicom.WritePlan(folder, "PID001", "1.2.3.40");
      TestSetup.Scan(framework);
      Assert.Null(framework.PatientBL.GetSinglePlanAsync(patient).Result);
    }

    /// <summary>
    /// A registry key held in memory.
    /// </summary>
    private class MemoryKey : IRegistryKey
    {
      /// <summary>
      /// Subkeys by name, each itself a MemoryKey, so nested keys form a tree in memory.
      /// </summary>
      private readonly Dictionary<string, MemoryKey> mKeys = new Dictionary<string, MemoryKey>();
      private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

      /// <summary>
      /// Returns the existing subkey when the name is already present, so a second CreateSubKey
      /// with the same name sees the values written through the first.
      /// </summary>
      public IRegistryKey CreateSubKey(string _name) => mKeys.TryGetValue(_name, out MemoryKey key) ? key : mKeys[_name] = new MemoryKey();
      public string[] GetSubKeyNames() => mKeys.Keys.ToArray();
      /// <summary>
      /// A missing value reads as null, as a missing subkey does in OpenSubKey.
      /// </summary>
      public object GetValue(string _name) => mValues.TryGetValue(_name, out object value) ? value : null;
      public IRegistryKey OpenSubKey(string _name) => mKeys.TryGetValue(_name, out MemoryKey key) ? key : null;
      public void SetValue(string _name, object _value) => mValues[_name] = _value;
      /// <summary>
      /// Dispose does nothing, so a key disposed in a using block keeps its contents for later
      /// reads.
      /// </summary>
      public void Dispose() { }
    }

    [Fact]
    public void FoldersToWatchRoundTripThroughARegistryKey()
    {
      var setup = new RegistrySetup("1.0");
      var key = new MemoryKey();
      var locked = new DateTime(2024, 3, 1, 8, 30, 0);

      // The first path has no trailing separator and the second has one; both read back ending in
      // exactly one separator.
      setup.SetFoldersToWatch(key, new List<FolderInfo>
      {
        new FolderInfo { Name = "CT", Path = "data", LockedState = 2, LockedSince = locked },
        new FolderInfo { Name = "Plans", Path = "plans" + Path.DirectorySeparatorChar },
      });
      // Blanks LockedSince in subkey Path_1, which SetFoldersToWatch must have created; the first
      // folder's date still reads back, and the asserts expect a blank value to read as null.
      key.OpenSubKey("Path_1").SetValue("LockedSince", "");
      IReadOnlyList<FolderInfo> folders = setup.GetFoldersToWatch(key);

      Assert.Equal(new[] { "data" + Path.DirectorySeparatorChar, "plans" + Path.DirectorySeparatorChar }, folders.Select(f => f.Path));
      Assert.Equal(new[] { "CT", "Plans" }, folders.Select(f => f.Name));
      // LockedState and LockedSince of the first folder survive the round trip as written.
      Assert.Equal(2, folders[0].LockedState);
      Assert.Equal(locked, folders[0].LockedSince);
      Assert.Null(folders[1].LockedSince);
    }
  }
}
