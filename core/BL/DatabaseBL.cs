/*
 * Keeps patients and the RT and image objects read from DICOM files in SQLite tables, starting on
 * an in-memory database and switching connection when Open is called. Add sorts each data set by
 * its SOP class or modality, inserts its patient if new and its objects under a unique UID, and
 * raises PatientAdded for a patient it inserted. The patient paging, object, file and folder
 * methods read back the same tables. Every method reaches the single connection through mLock and
 * the Execute, Scalar and Query helpers, which bind parameters and read results fully before the
 * lock is released.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BLCommon;
using DataModelAbstraction;
using DM;
using Microsoft.Data.Sqlite;
using NewBL;
using Usuals;

namespace BL
{
  /// <summary>
  /// The store of the patients and of their objects found in DICOM files: a SQLite database
  /// file, or an in-memory database when the program runs without one. Every access is
  /// serialized, since a connection serves one caller at a time.
  /// </summary>
  public class DatabaseBL : INewBL_Patient, INewBL_Plan, INewBL_Series, IExportDBL, IDataModelAbstraction
  {
    #region Constants

    /// <summary>
    /// The constructor and Drop both fall back to this database, which lives only as long as its
    /// connection.
    /// </summary>
    private const string mInMemory = "Data Source=:memory:";

    private const string mPlanClass = "1.2.840.10008.5.1.4.1.1.481.5";
    private const string mDoseClass = "1.2.840.10008.5.1.4.1.1.481.2";
    private const string mStructureSetClass = "1.2.840.10008.5.1.4.1.1.481.3";
    private const string mRTImageClass = "1.2.840.10008.5.1.4.1.1.481.1";
    /// <summary>
    /// A file whose SOP class is none of the four above is stored only when its modality is in this
    /// list, and then as a series and an image.
    /// </summary>
    private static readonly string[] mImageModalities = { "CT", "MR", "PT" };

    /// <summary>
    /// Dates are stored as invariant text in this format, which sorts in time order as text and
    /// keeps whole seconds only. GetPatients and GetFolders parse them back with the same format.
    /// </summary>
    private const string mDateFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Patients, their objects (each with its kind, its UID, the UID it refers to, and the file
    /// it was read from), and the shared folder configuration.
    /// </summary>
    private const string mSchema = @"
CREATE TABLE IF NOT EXISTS Patient (DbID INTEGER PRIMARY KEY, PatientID TEXT NOT NULL UNIQUE, Name TEXT, DisplayDateTime TEXT);
CREATE TABLE IF NOT EXISTS Object (DbID INTEGER PRIMARY KEY, PatientDbID INTEGER NOT NULL, Kind TEXT NOT NULL, UID TEXT NOT NULL UNIQUE,
  ParentUID TEXT, Label TEXT, Name TEXT, Number INTEGER, FrameOfReferenceUID TEXT, Path TEXT);
CREATE TABLE IF NOT EXISTS Folder (DbID INTEGER PRIMARY KEY, Name TEXT, Path TEXT NOT NULL UNIQUE, LockedState INTEGER, LockedSince TEXT);";

    #endregion

    #region Members

    /// <summary>
    /// Guards mConnection: every read or write through the connection happens inside a lock on this
    /// object.
    /// </summary>
    private readonly object mLock = new object();
    private SqliteConnection mConnection;

    #endregion

    public DatabaseBL()
    {
      // The store is usable from construction, before any database file is opened.
      Open(mInMemory);
    }

    public event EventHandler<EventTools.AddedEventArgs<IPatientDMA>> PatientAdded;

    #region Connection

    /// <summary>
    /// Runs before the schema when Open is asked to empty the database, and is also run by Drop.
    /// </summary>
    private const string mDropTables = "DROP TABLE IF EXISTS Patient; DROP TABLE IF EXISTS Object; DROP TABLE IF EXISTS Folder;";

    /// <summary>
    /// Replaces the connection by one to the given database, creating its tables, emptied first
    /// when asked. Throws when the database cannot be opened.
    /// </summary>
    public void Open(string _connection_string, bool _empty = false)
    {
      // The new connection is opened before the lock is taken, so a failure throws here and leaves
      // the current connection in use.
      var connection = new SqliteConnection(_connection_string);
      connection.Open();

      lock (mLock)
      {
        // The old connection is disposed only once the new one is open; for an in-memory database
        // this discards its contents.
        mConnection?.Dispose();
        mConnection = connection;
        // The schema uses CREATE TABLE IF NOT EXISTS, so an existing database keeps its rows
        // unless _empty put the drop statements first.
        Execute((_empty ? mDropTables : string.Empty) + mSchema);
      }
    }

    /// <summary>
    /// Drops every table and goes on with an empty in-memory database.
    /// </summary>
    public void Drop()
    {
      lock (mLock)
      {
        // The tables are dropped on the current connection, so a database file is emptied too.
        Execute(mDropTables);
      }

      // Open disposes the emptied connection and creates the tables again in a new in-memory
      // database.
      Open(mInMemory);
    }

    #endregion

    #region Adding

    /// <summary>
    /// Stores what a DICOM file holds; objects already stored are left as they are.
    /// </summary>
    public void Add(DicomDataSet _data_set, string _path)
    {
      string sop_class = _data_set.GetString(DicomDataSet.SOPClassUID);
      string modality = _data_set.GetString(DicomDataSet.Modality);
      // Data sets that match neither test are skipped before the patient is looked up, so they add
      // no patient either.
      if (sop_class != mPlanClass && sop_class != mDoseClass && sop_class != mStructureSetClass && sop_class != mRTImageClass
        && !mImageModalities.Contains(modality))
      {
        return;
      }

      var patient = new Patient(_data_set);
      PatientDMA added = null;

      lock (mLock)
      {
        // The patient is found or inserted under the same lock as its objects, so another Add
        // cannot insert the same patient between the check and the insert.
        long patient_id = AddPatient(patient, ref added);

        switch (sop_class)
        {
          case mPlanClass:
            var plan = new Plan(_data_set);
            // A plan's parent UID is the structure set it refers to.
            AddObject(patient_id, "Plan", plan.SOPInstanceUID, plan.ReferencedStructureSetUID, plan.Label, plan.Name, null, plan.FrameOfReference.UID, _path);
            // Beams and application setups are listed under their plan.
            for (int i = 0; i < plan.Beams.Count; i++)
            {
              // Beams and setups have no UID of their own, so one is built from the plan UID and
              // the index: plan UID X gives X/B0, X/B1. Reading the same plan again makes the same
              // UIDs, which the insert then ignores.
              AddObject(patient_id, "Beam", plan.SOPInstanceUID + "/B" + i, plan.SOPInstanceUID, null, plan.Beams[i].Name, i, null, null);
            }
            for (int i = 0; i < plan.ApplicationSetups.Count; i++)
            {
              AddObject(patient_id, "ApplicationSetup", plan.SOPInstanceUID + "/A" + i, plan.SOPInstanceUID, null, plan.ApplicationSetups[i].Name, i, null, null);
            }
            break;
          case mDoseClass:
            var dose = new Dose(_data_set);
            // Dose units go into the Label column, and the parent is the plan the dose refers to.
            AddObject(patient_id, "Dose", dose.SOPInstanceUID, dose.ReferencedPlanUID, dose.Units, null, null, dose.FrameOfReference.UID, _path);
            break;
          case mStructureSetClass:
            var structure_set = new StructureSet(_data_set);
            AddObject(patient_id, "StructureSet", structure_set.SOPInstanceUID, structure_set.ReferencedSeriesUID, null, null, null, structure_set.FrameOfReference.UID, _path);
            break;
          case mRTImageClass:
            var rt_image = new RTImage(_data_set);
            AddObject(patient_id, "RTImage", rt_image.SOPInstanceUID, null, rt_image.Label, null, null, null, _path);
            break;
          // Reached only for CT, MR or PT data sets whose SOP class is not one of the four RT
          // classes.
          default:
            var series = new Series(_data_set);
            var image = new Image(_data_set);
            // Each image file writes its series row again with no path; after the first, the
            // unique UID makes that insert do nothing. The image row points to the series through
            // its UID and carries the file path.
            AddObject(patient_id, "Series", series.SOPInstanceUID, null, series.Modality, null, series.SeriesNumber, series.FrameOfReference.UID, null);
            AddObject(patient_id, "Image", image.SOPInstanceUID, series.SOPInstanceUID, null, null, null, series.FrameOfReference.UID, _path);
            break;
        }
      }

      // added is set only when AddPatient inserted the patient, so the event fires once per new
      // patient, after the lock is released.
      if (added != null)
      {
        PatientAdded?.Invoke(this, new EventTools.AddedEventArgs<IPatientDMA>(added));
      }
    }

    private long AddPatient(Patient _patient, ref PatientDMA _added)
    {
      // Scalar gives null both when no row matches and when the column is NULL, and the next test
      // relies on that.
      object id = Scalar("SELECT DbID FROM Patient WHERE PatientID = @id", ("@id", _patient.ID));
      string date = _patient.DisplayDateTime?.ToString(mDateFormat, CultureInfo.InvariantCulture);

      if (id == null)
      {
        // The insert and last_insert_rowid run as one command on the same connection and return
        // the new DbID as a long.
        id = Scalar("INSERT INTO Patient (PatientID, Name, DisplayDateTime) VALUES (@id, @name, @date); SELECT last_insert_rowid();",
          ("@id", _patient.ID), ("@name", _patient.Name), ("@date", date));
        _added = new PatientDMA { DbID = (long)id, ID = _patient.ID, Name = _patient.Name, DisplayDateTime = _patient.DisplayDateTime };
      }
      else
      {
        // A known patient keeps its first non-null date, because COALESCE writes the new one only
        // where none is stored. Its name is not updated.
        Execute("UPDATE Patient SET DisplayDateTime = COALESCE(DisplayDateTime, @date) WHERE DbID = @db_id", ("@date", date), ("@db_id", id));
      }

      return (long)id;
    }

    private void AddObject(long _patient_id, string _kind, string _uid, string _parent_uid, string _label, string _name, int? _number, string _frame_of_reference_uid, string _path)
    {
      // INSERT OR IGNORE on the unique UID leaves an existing object untouched, so rescanning a
      // folder adds nothing twice. An object without a UID is keyed by its file path instead.
      Execute(@"INSERT OR IGNORE INTO Object (PatientDbID, Kind, UID, ParentUID, Label, Name, Number, FrameOfReferenceUID, Path)
VALUES (@patient, @kind, @uid, @parent, @label, @name, @number, @frame, @path)",
        ("@patient", _patient_id), ("@kind", _kind), ("@uid", _uid ?? _path), ("@parent", _parent_uid), ("@label", _label),
        ("@name", _name), ("@number", _number), ("@frame", _frame_of_reference_uid), ("@path", _path));
    }

    #endregion

    #region Patients

    public int CountPatients(IList<string> _filter_words)
    {
      string where = FilterCondition(_filter_words, out var parameters);

      lock (mLock)
      {
        // SQLite returns COUNT(*) as a 64-bit integer, hence the conversion.
        return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Patient" + where, parameters.ToArray()));
      }
    }

    public IList<IPatientDMA> GetPatients(IList<string> _filter_words, PatientSortRule _sort_rule, int _start, int _count)
    {
      string where = FilterCondition(_filter_words, out var parameters);
      // The sort column is the name for Alphabetic, PatientID for ID, and the display date for any
      // other property.
      string column = _sort_rule.Property == PatientSortProperty.Alphabetic ? "Name" : _sort_rule.Property == PatientSortProperty.ID ? "PatientID" : "DisplayDateTime";
      string direction = _sort_rule.Direction == SortDirection.Descending ? " DESC" : " ASC";
      parameters.Add(("@start", _start));
      parameters.Add(("@count", _count));

      lock (mLock)
      {
        // DbID in the same direction breaks ties, so pages taken with LIMIT and OFFSET neither
        // overlap nor skip rows. For example, start 20 and count 10 return the 21st to 30th
        // patients in that order. NULL dates sort first when ascending.
        return Query("SELECT DbID, PatientID, Name, DisplayDateTime FROM Patient" + where +
          " ORDER BY " + column + " COLLATE NOCASE" + direction + ", DbID" + direction + " LIMIT @count OFFSET @start",
          reader => (IPatientDMA)new PatientDMA
          {
            // A NULL name is read as an empty string and a NULL date as null.
            DbID = reader.GetInt64(0),
            ID = reader.GetString(1),
            Name = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
            DisplayDateTime = reader.IsDBNull(3) ? (DateTime?)null : DateTime.ParseExact(reader.GetString(3), mDateFormat, CultureInfo.InvariantCulture),
          }, parameters.ToArray());
      }
    }

    /// <summary>
    /// Every word must occur in the patient's name or ID, whatever the case.
    /// </summary>
    private static string FilterCondition(IList<string> _filter_words, out List<(string, object)> _parameters)
    {
      _parameters = new List<(string, object)>();
      var conditions = new List<string>();

      // A null list gives no condition, so every patient matches.
      foreach (string word in _filter_words ?? new string[0])
      {
        // Each word gets its own parameter, @w0, @w1 and so on. For example, the words Ann and 12
        // give two conditions joined by AND.
        string name = "@w" + conditions.Count;
        conditions.Add("(instr(lower(Name), " + name + ") > 0 OR instr(lower(PatientID), " + name + ") > 0)");
        // The word is lowered here and the columns are lowered with lower() in SQL, so both sides
        // are compared in lower case, and instr finds the word anywhere in the text.
        _parameters.Add((name, word.ToLowerInvariant()));
      }

      return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
    }

    public Task<long?> GetSinglePlanAsync(long _patient_id)
    {
      // Runs the query on a thread-pool thread, which still waits on mLock like any other call.
      return Task.Run(() =>
      {
        lock (mLock)
        {
          List<long> plans = Query("SELECT DbID FROM Object WHERE Kind = 'Plan' AND PatientDbID = @patient",
            reader => reader.GetInt64(0), ("@patient", _patient_id));

          // Only a patient with exactly one plan gets its DbID back; none or several give null.
          return plans.Count == 1 ? plans[0] : (long?)null;
        }
      });
    }

    #endregion

    #region Objects

    /// <summary>
    /// The column order here matches the indexes ReadObject reads.
    /// </summary>
    private const string mObjectColumns = "SELECT DbID, PatientDbID, Kind, UID, ParentUID, Label, Name, Number, FrameOfReferenceUID, Path FROM Object";

    /// <summary>
    /// Nullable columns come back as null; DbID, PatientDbID, Kind and UID are NOT NULL in the
    /// schema and are read directly.
    /// </summary>
    private static ObjectRecord ReadObject(SqliteDataReader _reader)
    {
      return new ObjectRecord
      {
        DbID = _reader.GetInt64(0),
        PatientDbID = _reader.GetInt64(1),
        Kind = _reader.GetString(2),
        UID = _reader.GetString(3),
        ParentUID = _reader.IsDBNull(4) ? null : _reader.GetString(4),
        Label = _reader.IsDBNull(5) ? null : _reader.GetString(5),
        Name = _reader.IsDBNull(6) ? null : _reader.GetString(6),
        Number = _reader.IsDBNull(7) ? (int?)null : _reader.GetInt32(7),
        FrameOfReferenceUID = _reader.IsDBNull(8) ? null : _reader.GetString(8),
        Path = _reader.IsDBNull(9) ? null : _reader.GetString(9),
      };
    }

    public ObjectRecord GetObject(long _db_id)
    {
      lock (mLock)
      {
        // Null when no object has that DbID.
        return Query(mObjectColumns + " WHERE DbID = @id", ReadObject, ("@id", _db_id)).FirstOrDefault();
      }
    }

    public IList<ObjectRecord> GetPatientObjects(long _patient_id)
    {
      lock (mLock)
      {
        // Rows come in insertion order, so a newly added plan precedes its beams and setups.
        return Query(mObjectColumns + " WHERE PatientDbID = @patient ORDER BY DbID", ReadObject, ("@patient", _patient_id));
      }
    }

    /// <summary>
    /// With no _db_id, every object of the patient that has a file path is returned; objects stored
    /// without a path, such as series, beams and application setups, never are.
    /// </summary>
    public IList<(string PatientName, string Path)> GetFiles(long _patient_id, long? _db_id)
    {
      // GetPatientObjects takes the lock itself; the patient name is then read under a second
      // lock.
      IList<ObjectRecord> objects = GetPatientObjects(_patient_id);
      // An id that belongs to no object of this patient leaves selected null, and then no file is
      // returned.
      ObjectRecord selected = _db_id.HasValue ? objects.FirstOrDefault(o => o.DbID == _db_id.Value) : null;
      string name;
      lock (mLock)
      {
        // Null when the patient row is missing or has no name.
        name = Scalar("SELECT Name FROM Patient WHERE DbID = @id", ("@id", _patient_id)) as string;
      }

      // A series is exported with its images.
      return objects.Where(o => o.Path != null && (!_db_id.HasValue || o == selected || (selected?.Kind == "Series" && o.Kind == "Image" && o.ParentUID == selected.UID)))
        .Select(o => (name, o.Path)).ToList();
    }

    #endregion

    #region Folders

    /// <summary>
    /// Makes the shared configuration the given folders, with their lock.
    /// </summary>
    public void SaveFolders(IEnumerable<FolderInfo> _folders)
    {
      lock (mLock)
      {
        // The table is cleared first, so folders absent from _folders disappear from the shared
        // configuration.
        Execute("DELETE FROM Folder");
        foreach (FolderInfo folder in _folders)
        {
          // ON CONFLICT matters only for a path given twice in _folders: the first name stays, and
          // the last lock state and time win.
          Execute(@"INSERT INTO Folder (Name, Path, LockedState, LockedSince) VALUES (@name, @path, @state, @since)
ON CONFLICT(Path) DO UPDATE SET LockedState = @state, LockedSince = @since",
            ("@name", folder.Name), ("@path", folder.Path), ("@state", folder.LockedState),
            ("@since", folder.LockedSince?.ToString(mDateFormat, CultureInfo.InvariantCulture)));
        }
      }
    }

    public List<FolderInfo> GetFolders()
    {
      lock (mLock)
      {
        // Folders come back in the order SaveFolders received them, and a NULL lock state reads as
        // 0.
        return Query("SELECT Name, Path, LockedState, LockedSince FROM Folder ORDER BY DbID", reader => new FolderInfo
        {
          Name = reader.IsDBNull(0) ? null : reader.GetString(0),
          Path = reader.GetString(1),
          LockedState = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
          LockedSince = reader.IsDBNull(3) ? (DateTime?)null : DateTime.ParseExact(reader.GetString(3), mDateFormat, CultureInfo.InvariantCulture),
        });
      }
    }

    #endregion

    #region SQL

    /// <summary>
    /// Called only from Execute, Scalar and Query, whose callers hold mLock, since Open may replace
    /// mConnection.
    /// </summary>
    private SqliteCommand Command(string _sql, (string, object)[] _parameters)
    {
      SqliteCommand command = mConnection.CreateCommand();
      command.CommandText = _sql;
      foreach ((string name, object value) in _parameters)
      {
        // Null values are bound as DBNull so that they reach SQLite as NULL.
        command.Parameters.AddWithValue(name, value ?? DBNull.Value);
      }

      return command;
    }

    private void Execute(string _sql, params (string, object)[] _parameters)
    {
      using (SqliteCommand command = Command(_sql, _parameters))
      {
        command.ExecuteNonQuery();
      }
    }

    private object Scalar(string _sql, params (string, object)[] _parameters)
    {
      using (SqliteCommand command = Command(_sql, _parameters))
      {
        object value = command.ExecuteScalar();
        // ExecuteScalar yields null when there is no row and DBNull for a NULL column; both come
        // out as null.
        return value == DBNull.Value ? null : value;
      }
    }

    /// <summary>
    /// Every row is read into the list before the reader is disposed, so callers can return the
    /// list after leaving the lock.
    /// </summary>
    private List<T> Query<T>(string _sql, Func<SqliteDataReader, T> _read, params (string, object)[] _parameters)
    {
      var result = new List<T>();
      using (SqliteCommand command = Command(_sql, _parameters))
      using (SqliteDataReader reader = command.ExecuteReader())
      {
        while (reader.Read())
        {
          result.Add(_read(reader));
        }
      }

      return result;
    }

    #endregion

    /// <summary>
    /// The patient row as handed to callers of GetPatients and to PatientAdded handlers.
    /// </summary>
    private class PatientDMA : IPatientDMA
    {
      public long DbID { get; set; }

      public string ID { get; set; }

      public string Name { get; set; }

      public DateTime? DisplayDateTime { get; set; }
    }
  }
}
