/*
 * The registry key operations the settings code uses, as an interface; OurRegistryKey implements
 * it over a RegistryKey, and disposing a key closes it.
 */
using System;

namespace BLCommon
{
  public interface IRegistryKey : IDisposable
  {
    IRegistryKey CreateSubKey(string _name);

    string[] GetSubKeyNames();

    object GetValue(string _name);

    IRegistryKey OpenSubKey(string _name);

    void SetValue(string _name, object _value);
  }
}
