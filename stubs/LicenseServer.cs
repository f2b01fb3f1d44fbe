// Stand-in for the licence server, which cannot be reached from here. It refuses every
// activation, online and offline, so the program's licence check stays in force.

namespace Licensing
{
  public static class LicenseServer
  {
    /// <summary>
    /// Online activation of the key for this computer: always refused.
    /// </summary>
    public static bool Activate(string _activation_key, string _computer_key)
    {
      return false;
    }

    /// <summary>
    /// Offline activation, with the key the licence server issued for this computer: always
    /// refused.
    /// </summary>
    public static bool ValidateOffline(string _activation_key, string _computer_key)
    {
      return false;
    }
  }
}
