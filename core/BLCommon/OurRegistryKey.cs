using Microsoft.Win32;

namespace BLCommon
{
  /// <summary>
  /// A registry key that may be missing: every member of a missing key reads as empty.
  /// </summary>
  public class OurRegistryKey : IRegistryKey
  {
    public OurRegistryKey(RegistryKey _key)
    {
      Key = _key;
    }

    public RegistryKey Key { get; }

    /// <summary>
    /// Deletes a subtree of HKEY_CURRENT_USER; a missing subtree is no error.
    /// </summary>
    public static void DeleteSubKeyTree(string _sub_key_path)
    {
      Registry.CurrentUser.DeleteSubKeyTree(_sub_key_path, false);
    }

    public IRegistryKey CreateSubKey(string _name)
    {
      return Key == null ? null : new OurRegistryKey(Key.CreateSubKey(_name));
    }

    /// <summary>
    /// Closes the key, so its handle is not kept until finalization.
    /// </summary>
    public void Dispose()
    {
      Key?.Dispose();
    }

    public string[] GetSubKeyNames()
    {
      return Key?.GetSubKeyNames();
    }

    public object GetValue(string _name)
    {
      return Key?.GetValue(_name);
    }

    public IRegistryKey OpenSubKey(string _name)
    {
      RegistryKey key = Key?.OpenSubKey(_name);

      return key == null ? null : new OurRegistryKey(key);
    }

    /// <summary>
    /// A null value deletes the value, since the registry stores no null.
    /// </summary>
    public void SetValue(string _name, object _value)
    {
      if (_value == null)
      {
        Key?.DeleteValue(_name, false);
      }
      else
      {
        Key?.SetValue(_name, _value);
      }
    }
  }
}
