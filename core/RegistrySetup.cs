/*
 * Keeps per-user application settings in the current user's registry hive, under subkeys built
 * from the version string passed to the constructor. Most getters read a value once, then return
 * it from a nullable field or dictionary, where null or a missing entry means "not read yet".
 * Setters write through to the registry using the private ReadInt, WriteInt, ReadString and
 * WriteString helpers, which log exceptions and fall back to defaults. Watched folders are cached
 * in a list guarded by one lock. GetFoldersToWatch(out) must load that list before
 * SetFoldersToWatch can succeed, because SetFoldersToWatch returns eNoMemory while the cache is
 * still null.
 */
using BL;
using BLCommon;
using DM;
using Log;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace Telvivel
{
  // helper class to support default folder values
  public class RegistrySetup : ISetup
  {
    /// <summary>
    /// Created once per instance; every use goes through ?. so a null logger just skips logging.
    /// </summary>
    private ILogger Logger { get; } = LogManager.GetLogger();

    /// <summary>
    /// Cache of watched folders, guarded by mFoldersLock; stays null until the folder subkeys have
    /// been parsed.
    /// </summary>
    private System.Collections.Generic.List<FolderInfo> mFolders = null;
    /// <summary>
    /// These nullable caches use null to mean "not read from the registry yet"; the getters below
    /// fill them on first access.
    /// </summary>
    private int? mRefreshTimeout = null;
    private int? mDoseDrawing = null;
    private bool? mROIsVisible = null;
    private bool? mIsServer = null;
    private bool? mDoNotShowDbProblemWindow = null;
    /// <summary>
    /// Maps a window name to its cached maximized flag; entries are added on first read or on a
    /// successful write.
    /// </summary>
    private Dictionary<string, bool> mWindowMaximized = new Dictionary<string, bool>();
    private bool? mUseAdditionalAbsoluteYAxis = null;

    /// <summary>
    /// Root path relative to the current user hive; InitializeKeys joins it with the version and
    /// mSettings to form every key below.
    /// </summary>
    private const string mSubKey = @"Software\Weltelor Software\RTmedes\";
    private const string mSettings = @"\Settings";
    private string mFoldersSettings = null;

    /// <summary>
    /// Full subkey paths, assigned once by InitializeKeys from the constructor.
    /// </summary>
    private string mKeyFoldersToWatch = null;
    private string mKeyLastFolders = null;
    private string mKeyWindows = null;
    private string mKeyWorkingArea = null;
    private string mKeyDatabase = null;
    private string mKeyPerformance = null;
    private string mKeyDVHSetings = null;

    private const string mLastExportFolderValue = @"LastExportFolder";
    /// <summary>
    /// Prefix for the per-folder subkeys, so the folders are stored as Path_0, Path_1 and so on in
    /// list order.
    /// </summary>
    private const string mbaseValue = @"Path_";
    private const string mLeft = @"Left";
    private const string mTop = @"Top";
    private const string mHeight = @"Height";
    private const string mWidth = @"Width";
    private const string mMaximized = @"Maximized";

    // Database settings names
    private const string mDbServerInstanceNameValue = @"DbServerInstanceName";
    private const string mDbServerNameValue = @"DbServerName";
    private const string mDbNameValue = @"DbName";
    private const string mIsServerName = @"IsServer";
    private const string mConnectionStringValue = @"DbConnectionString";

    // Working area settings
    private const string mDoseDrawingName = @"DoseDrawing";
    private const string mROIsVisibleName = @"ROIsVisible";

    // Database settings
    private const string mDoNotShowDbProblemWindowName = @"DoNotShowDbProblemWindow";

    // Performance settings
    private const string mSourcesParalelMaxName = @"SourcesParalelMax";
    private const string mFilesParallelDivider10Name = @"FilesParallelDivider10";

    /// <summary>
    /// Only values greater than 1 are cached here; otherwise the getters keep returning their
    /// defaults.
    /// </summary>
    private int? mSourcesParalelMax = null;
    private int? mFilesParallelDivider10= null;

    // DVH settings
    private const string mUseAdditionalAbsoluteYAxisName = @"AdditionalAbsoluteYAxis";

    /// <summary>
    /// The first three strings are re-read whenever they are null or empty; the connection string
    /// is re-read only while it is null.
    /// </summary>
    private string mDbServerInstanceName = null;
    private string mDbServerName = null;
    private string mDbName = null;
    private string mConnectionString = null;

    /// <summary>
    /// Shared by every method that touches mFolders. C# locks are re-entrant, so the nested locking
    /// between the folder methods works on one thread.
    /// </summary>
    private object mFoldersLock = new object();

    /// <summary>
    /// An empty string means "not loaded", so an empty or missing stored value causes a registry
    /// read on every get.
    /// </summary>
    private string mLastExportFolder = @"";
    /// <summary>
    /// Caches widths per window name, so GetWindowWidth reads the registry once for each window.
    /// </summary>
    private Dictionary<string, int> mWindowWidthDictionary = new Dictionary<string, int>();
    private string mFolderRefreshTimeout = @"FolderRefreshTimeout";

    /// <summary>
    /// The version picks the subtree for all settings, so keys must be initialized before any
    /// getter or setter runs.
    /// </summary>
    public RegistrySetup(string _version)
    {
      Version = _version;
      InitializeKeys(Version);
    }

    public int FolderRefreshTimeout
    {
      get
      {
        // Used when the value or key is missing or unreadable; ReadInt then returns this default
        // and it is cached like a real value.
        int def = 3;

        if (mRefreshTimeout.HasValue)
        {
          return mRefreshTimeout.Value;
        }

        ReadInt(mFoldersSettings, mFolderRefreshTimeout, def, out int timeout);

        mRefreshTimeout = timeout;

        return mRefreshTimeout.Value;
      }

      set
      {
        // Comparing an int with the nullable cache: before any read the cache is null, so the
        // first set always writes.
        if (value != mRefreshTimeout)
        {
          mRefreshTimeout = value;
          WriteInt(mFoldersSettings, mFolderRefreshTimeout, value);
        }
      }
    }

    public string LastExportFolder
    {
      get
      {
        string strDefaul = @"";

        if (mLastExportFolder.Length > 0)
        {
          return mLastExportFolder;
        }

        ReadString(mKeyLastFolders, mLastExportFolderValue, strDefaul, out string ret);

        mLastExportFolder = ret;

        return mLastExportFolder;
      }

      set
      {
        // Writes only on a change; the registry is left untouched when the same path is set again.
        if (!(value == mLastExportFolder))
        {
          mLastExportFolder = value;
          WriteString(mKeyLastFolders, mLastExportFolderValue, value);
        }
      }
    }

    public string Version { get; }

    /// <summary>
    /// Returns a SettingsErrorNums code. The registry is read only while the cache is null; later
    /// calls reuse it.
    /// </summary>
    public int GetFoldersToWatch(out IList<FolderInfo> _folders)
    {
      lock (mFoldersLock)
      {
        _folders = null;

        try
        {
          if (mFolders == null)
          {
            using (OurRegistryKey folderToWatch = new OurRegistryKey(Registry.CurrentUser.OpenSubKey(mKeyFoldersToWatch)))
            {
              GetFoldersToWatch(folderToWatch);
            }
          }

          // A new list holding the same FolderInfo instances, so callers can add or remove entries
          // without changing the cache.
          _folders = new List<FolderInfo>();

          foreach (FolderInfo folder in mFolders)
          {
            _folders.Add(folder);
          }
        }
        catch (ObjectDisposedException ex)
        {
          Logger?.Warn(ex);
          return (int)SettingsErrorNums.eObjectDisposed;
        }
        catch (SecurityException ex)
        {
          Logger?.Warn(ex);
          return (int)SettingsErrorNums.eSecurity;
        }
        catch (UnauthorizedAccessException _ex)
        {
          Logger?.Warn(_ex);
          return (int)SettingsErrorNums.eUnauthorized;
        }
        catch (IOException _ex)
        {
          Logger?.Warn(_ex);
          return (int)SettingsErrorNums.eIOError;
        }
      }

      return (int)SettingsErrorNums.eSuccess;
    }

    /// <summary>
    /// Rebuilds mFolders from the subkeys of the given key and returns the cache itself. A null key
    /// returns null and leaves the existing cache unchanged.
    /// </summary>
    public IReadOnlyList<FolderInfo> GetFoldersToWatch(IRegistryKey _key)
    {
      if (_key == null)
      {
        return null;
      }

      lock (mFoldersLock)
      {
        mFolders = new List<FolderInfo>();

        // Folders are added in the order the subkey names are returned.
        string[] subkeys = _key.GetSubKeyNames();
        if (subkeys != null)
        {
          foreach (string value in subkeys)
          {
            if (value != null)
            {
              using (IRegistryKey itemKey = _key.OpenSubKey(value))
              {
                if (itemKey != null)
                {
                  FolderInfo folder = new FolderInfo();

                  // Convert.ToInt32 turns a missing value (null) into 0.
                  folder.LockedState = Convert.ToInt32(itemKey.GetValue("LockedState"));
                  folder.LockedSince = null;

                  object obj = itemKey.GetValue("LockedSince");
                  if (obj != null)
                  {
                    // An empty string here leaves LockedSince null instead of making
                    // Convert.ToDateTime throw.
                    if (obj.ToString()?.Length > 0)
                    {
                      folder.LockedSince = Convert.ToDateTime(obj);
                    }
                  }

                  folder.Name = itemKey.GetValue("Name") as string;
                  string source = itemKey.GetValue("Path") as string;
                  folder.Path = FileCommon.EndPathBySeparator(source);

                  mFolders.Add(folder);
                }
              }
            }
          }
        }


        return mFolders;
      }
    }

    /// <summary>
    /// Replaces the whole stored folder list. The old subtree is deleted, every entry is written
    /// again, and the cache is then refilled with copies of the caller's folders.
    /// </summary>
    public int SetFoldersToWatch(List<FolderInfo> _folders)
    {
      if (_folders == null || mFolders == null)
      {
        return (int)SettingsErrorNums.eNoMemory;
      }

      try
      {
        // Deleting first stops stale entries from surviving. For example, with 5 stored folders
        // and 3 new ones, Path_3 and Path_4 would otherwise stay in the registry.
        RemoveFoldersToWatch();

        // CreateSubKey recreates the key that RemoveFoldersToWatch just deleted.
        using (OurRegistryKey folderToWatch = new OurRegistryKey(Registry.CurrentUser.CreateSubKey(mKeyFoldersToWatch)))
        {
          if (folderToWatch == null)
          {
            return (int)SettingsErrorNums.eNoMemory;
          }

          SetFoldersToWatch(folderToWatch, _folders);
        }

        // ulozime si to do liste
        foreach (FolderInfo folder in _folders)
        {
          // Copies are stored, so later edits to the caller's FolderInfo objects do not reach the
          // cache.
          mFolders.Add(new FolderInfo()
          {
            Name = folder.Name,
            Path = folder.Path,
            LockedState = folder.LockedState,
            LockedSince = folder.LockedSince,
          });
        }
      }
      catch (ObjectDisposedException ex)
      {
        Logger?.Warn(ex);
        return (int)SettingsErrorNums.eObjectDisposed;
      }
      catch (SecurityException ex)
      {
        Logger?.Warn(ex);
        return (int)SettingsErrorNums.eSecurity;
      }
      catch (UnauthorizedAccessException ex)
      {
        Logger?.Warn(ex);
        return (int)SettingsErrorNums.eUnauthorized;
      }
      catch (IOException ex)
      {
        Logger?.Warn(ex);
        return (int)SettingsErrorNums.eIOError;
      }
      catch (Exception ex)
      {
        // Any other exception is logged and reported with the same code as the null-argument case.
        LogManager.GetLogger().Warn(ex);
        return (int)SettingsErrorNums.eNoMemory;
      }

      return (int)SettingsErrorNums.eSuccess;
    }

    /// <summary>
    /// Writes folder i under subkey Path_i with four values. The index-based names mean the order
    /// is kept when the list is read back.
    /// </summary>
    public void SetFoldersToWatch(IRegistryKey _key, List<FolderInfo> _folders)
    {
      lock (mFoldersLock)
      {
        for (int i = 0; i < _folders.Count; i++)
        {
          string keyPath = mbaseValue + i;

          using (IRegistryKey folderKey = _key.CreateSubKey(keyPath))
          {
            if (_folders[i].LockedSince != null)
            {
              folderKey.SetValue("LockedSince", Convert.ToDateTime(_folders[i].LockedSince));
            }
            else
            {
              folderKey.SetValue("LockedSince", null);
            }

            folderKey.SetValue("LockedState", Convert.ToInt32(_folders[i].LockedState));
            folderKey.SetValue("Name", _folders[i].Name);
            folderKey.SetValue("Path", _folders[i].Path);
          }
        }
      }
    }

    /// <summary>
    /// Each window gets its own subkey named after it. Left and top default to 0 and are read from
    /// the registry on every call.
    /// </summary>
    public int GetWindowLeft(string _window_name)
    {
      ReadInt(mKeyWindows + @"\" + _window_name, mLeft, 0, out int out_int);
      return out_int;
    }

    public int GetWindowTop(string _window_name)
    {
      ReadInt(mKeyWindows + @"\" + _window_name, mTop, 0, out int out_int);
      return out_int;
    }

    public int GetWindowHeight(string _window_name)
    {
      // Defaults to 500 when no height is stored; this value is not cached.
      ReadInt(mKeyWindows + @"\" + _window_name, mHeight, 500, out int out_int);
      return out_int;
    }

    public int GetWindowWidth(string _window_name)
    {
      // Defaults to 512 on first read, and that default is cached like a stored value.
      if (!mWindowWidthDictionary.TryGetValue(_window_name, out int width))
      {
        ReadInt(mKeyWindows + @"\" + _window_name, mWidth, 512, out width);
        mWindowWidthDictionary[_window_name] = width;
      }

      return width;
    }

    public bool GetWindowMaximized(string _window_name)
    {
      if (!mWindowMaximized.TryGetValue(_window_name, out bool maximized))
      {
        ReadInt(mKeyWindows + @"\" + _window_name, mMaximized, 0, out int value);
        // Any non-zero stored int counts as maximized.
        maximized = Convert.ToBoolean(value);
        mWindowMaximized[_window_name] = maximized;
      }

      return maximized;
    }

    public void SetWindowLeft(string _window_name, int _left)
    {
      WriteInt(mKeyWindows + @"\" + _window_name, mLeft, _left);
    }

    public void SetWindowTop(string _window_name, int _top)
    {
      WriteInt(mKeyWindows + @"\" + _window_name, mTop, _top);
    }

    public void SetWindowHeight(string _window_name, int _height)
    {
      WriteInt(mKeyWindows + @"\" + _window_name, mHeight, _height);
    }

    public void SetWindowWidth(string _window_name, int _width)
    {
      // The cache changes even if the registry write below fails, unlike SetWindowMaximized.
      mWindowWidthDictionary[_window_name] = _width;

      WriteInt(mKeyWindows + @"\" + _window_name, mWidth, _width);
    }

    public void SetWindowMaximized(string _window_name, bool _is_maximized)
    {
      // The cached flag changes only when WriteInt reports success.
      if (WriteInt(mKeyWindows + @"\" + _window_name, mMaximized, Convert.ToInt32(_is_maximized)))
      {
        mWindowMaximized[_window_name] = _is_maximized;
      }
    }

    public int GetDoseDrawing()
    {
      if (!mDoseDrawing.HasValue)
      {
        // Defaults to 1 when nothing is stored.
        ReadInt(mKeyWorkingArea, mDoseDrawingName, 1, out int out_int);
        mDoseDrawing = out_int;
      }

      return mDoseDrawing.Value;
    }

    public void SetDoseDrawing(int _dose_drawing)
    {
      // The cache is updated only if it was already loaded. Otherwise the next get reads back the
      // value written below. The same pattern is used by the other boolean setters.
      if (mDoseDrawing.HasValue)
      {
        mDoseDrawing = _dose_drawing;
      }

      WriteInt(mKeyWorkingArea, mDoseDrawingName, _dose_drawing);
    }

    public bool GetROIsVisible()
    {
      if (!mROIsVisible.HasValue)
      {
        ReadInt(mKeyWorkingArea, mROIsVisibleName, 1, out int out_int);
        mROIsVisible = Convert.ToBoolean(out_int);
      }

      return mROIsVisible.Value;
    }

    public void SetROIsVisible(bool _is_visible)
    {
      if (mROIsVisible.HasValue)
      {
        mROIsVisible = _is_visible;
      }

      WriteInt(mKeyWorkingArea, mROIsVisibleName, Convert.ToInt32(_is_visible));
    }

    public bool GetIsServer()
    {
      if (!mIsServer.HasValue)
      {
        // A missing value gives 1, so the instance counts as a server by default.
        ReadInt(mKeyDatabase, mIsServerName, 1, out int out_int);
        mIsServer = Convert.ToBoolean(out_int);
      }

      return mIsServer.Value;
    }

    public void SetIsServer(bool _is_server)
    {
      if (mIsServer.HasValue)
      {
        mIsServer = _is_server;
      }

      WriteInt(mKeyDatabase, mIsServerName, Convert.ToInt32(_is_server));
    }

    public string GetDbSrvrInstanceName()
    {
      if (mDbServerInstanceName == null || mDbServerInstanceName.Length == 0)
      {
        // Fallback names used when the database values are missing or empty.
        ReadString(mKeyDatabase, mDbServerInstanceNameValue, @"rtmedes_db_srvr", out string temp);
        mDbServerInstanceName = temp;
      }

      return mDbServerInstanceName;
    }

    // localdb = @"(localdb)" ; Local = @"."
    public string GetDbSrvrName()
    {
      if (mDbServerName == null || mDbServerName.Length == 0)
      {
        ReadString(mKeyDatabase, mDbServerNameValue, @"(localdb)", out string temp);
        mDbServerName = temp;
      }

      return mDbServerName;
    }

    public string GetDbName()
    {
      if (mDbName == null || mDbName.Length == 0)
      {
        ReadString(mKeyDatabase, mDbNameValue, @"rtmedes_db", out string temp);
        mDbName = temp;
      }

      return mDbName;
    }

    public string GetDbConnectionString()
    {
      if (mConnectionString == null)
      {
        // With a null default, a missing or empty value leaves the cache null, so the registry is
        // read again on the next call.
        ReadString(mKeyDatabase, mConnectionStringValue, null, out string temp);
        mConnectionString = temp;
      }
      
      return mConnectionString;
    }

    public bool GetDoNotShowDbProblemWindow()
    {
      if (!mDoNotShowDbProblemWindow.HasValue)
      {
        ReadInt(mKeyDatabase, mDoNotShowDbProblemWindowName, 0, out int out_int);
        mDoNotShowDbProblemWindow = Convert.ToBoolean(out_int);
      }

      return mDoNotShowDbProblemWindow.Value;
    }

    public void SetDoNotShowDbProblemWindow(bool _can_show)
    {
      if (mDoNotShowDbProblemWindow.HasValue)
      {
        mDoNotShowDbProblemWindow = _can_show;
      }

      // The parameter is stored as given, as 1 for true and 0 for false.
      WriteInt(mKeyDatabase, mDoNotShowDbProblemWindowName, Convert.ToInt32(_can_show));
    }

    public int GetSourcesParallelMax()
    {
      int def = 2;

      if (mSourcesParalelMax.HasValue)
      {
        return mSourcesParalelMax.Value;
      }

      // For example, a stored 4 is cached and returned; a stored 1 is not cached and 2 is
      // returned. A missing value yields 2, which is greater than 1 and so is cached.
      ReadInt(mKeyPerformance, mSourcesParalelMaxName, def, out int out_size);

      if (out_size > 1)
      {
        mSourcesParalelMax = out_size;
      }

      return mSourcesParalelMax ?? def;
    }

    public int GetFilesParallelDivider10()
    {
      int def = 30;

      if (mFilesParallelDivider10.HasValue)
      {
        return mFilesParallelDivider10.Value;
      }

      // Same rule as GetSourcesParallelMax: stored values of 0 or 1 fall back to 30 and are never
      // cached.
      ReadInt(mKeyPerformance, mFilesParallelDivider10Name, def, out int out_size);

      if (out_size > 1)
      {
        mFilesParallelDivider10 = out_size;
      }

      return mFilesParallelDivider10 ?? def;
    }

    public bool GetUseAdditionalAbsoluteYAxis()
    {
      if (!mUseAdditionalAbsoluteYAxis.HasValue)
      {
        // Defaults to 1 (true). This class only reads this setting and never writes it.
        ReadInt(mKeyDVHSetings, mUseAdditionalAbsoluteYAxisName, 1, out int out_int);
        mUseAdditionalAbsoluteYAxis = Convert.ToBoolean(out_int);
      }

      return mUseAdditionalAbsoluteYAxis.Value;
    }

    /// <summary>
    /// Clears both the registry subtree and the cache. The caller has already checked that mFolders
    /// is not null.
    /// </summary>
    private void RemoveFoldersToWatch()
    {
      lock (mFoldersLock)
      {
        OurRegistryKey.DeleteSubKeyTree(mKeyFoldersToWatch);
        mFolders.Clear();
      }
    }

    /// <summary>
    /// Always returns true; callers rely only on _out_int, which starts as the default, so a
    /// missing key or a failure leaves the default in place.
    /// </summary>
    private static bool ReadInt(string _key, string _value, int _default, out int _out_int)
    {
      int? ret = null;
      _out_int = _default;

      try
      {
        using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_key))
        {
          if (rk != null)
          {
            // Unboxing a missing value (null) into int throws NullReferenceException, which is
            // swallowed below. A value of another type throws InvalidCastException, which is
            // logged, and the default is kept.
            ret = (int)rk.GetValue(_value);

            if (ret.HasValue)
            {
              _out_int = ret.Value;
            }
          }
        }
      }
      catch (NullReferenceException)
      {

      }
      catch (Exception ex)
      {
        ILogger logger = LogManager.GetLogger();
        logger?.Error(ex);
      }


      return true;
    }

    /// <summary>
    /// CreateSubKey creates any missing part of the path. An int value is stored as a DWORD.
    /// Returns false only when an exception was caught and logged.
    /// </summary>
    private static bool WriteInt(string _key, string _value, int _valueToSet)
    {
      try
      {
        using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_key))
        {
          if (rk != null)
          {
            rk.SetValue(_value, _valueToSet);
          }
        }
      }
      catch (Exception ex)
      {
        ILogger logger = LogManager.GetLogger();
        logger?.Error(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns false with the default when the key is missing or an exception is logged. A null or
    /// empty stored value also yields the default but returns true.
    /// </summary>
    private static bool ReadString(string _key, string _value, string _default, out string _out_string)
    {
      _out_string = null;
      try
      {
        using (OurRegistryKey rk = new OurRegistryKey(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_key)))
        {
          if (rk != null)
          {
            if (rk.Key == null)
            {
              _out_string = _default;

              return false;
            }

            // A non-string value makes this cast throw, which sends it to the catch block and the
            // default.
            _out_string = (string)rk.GetValue(_value);
          }
        }
      }
      catch (Exception ex)
      {
        ILogger logger = LogManager.GetLogger();
        logger?.Error(ex);

        _out_string = _default;

        return false;
      }

      if (_out_string == null || _out_string.Length == 0)
      {
        _out_string = _default;
      }

      return true;
    }

    private static bool WriteString(string _key, string _value, string _valueToSet)
    {
      try
      {
        // Creates the key path if it is missing, so the first write of a setting succeeds.
        using (OurRegistryKey rk = new OurRegistryKey(Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_key)))
        {
          if (rk != null)
          {
            rk.SetValue(_value, _valueToSet);
          }
        }
      }
      catch (Exception ex)
      {
        ILogger logger = LogManager.GetLogger();
        logger?.Error(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds all section paths from the same prefix. For version "v1", the watched folders live at
    /// mSubKey + "v1\Settings\FoldersToWatch".
    /// </summary>
    private void InitializeKeys(string _version)
    {
      mFoldersSettings = mSubKey + _version + mSettings + @"\Folder";
      mKeyFoldersToWatch = mSubKey + _version + mSettings + @"\FoldersToWatch";
      mKeyLastFolders = mSubKey + _version + mSettings + @"\LastFolders";
      mKeyWindows = mSubKey + _version + mSettings + @"\Windows";
      mKeyWorkingArea = mSubKey + _version + mSettings + @"\WorkingArea";
      mKeyDatabase = mSubKey + _version + mSettings + @"\Database";
      mKeyPerformance = mSubKey + _version + mSettings + @"\Performance";
      mKeyDVHSetings = mSubKey + _version + mSettings + @"\DVH";
    }
  }
}
