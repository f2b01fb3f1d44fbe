/*
 * Checks a setup's activation and computer keys with the licensing library, offline or online as
 * the setup says, and formats the outcome for the log.
 */
using DM;
using Licensing;

namespace BL
{
  /// <summary>
  /// Validates the licence keys against the licence server.
  /// </summary>
  public class LicenseBL
  {
    public bool IsLicenseValid(SetupDM _setup)
    {
      // A null setup or an empty key means not valid, without calling the licensing library.
      if (string.IsNullOrEmpty(_setup?.ActivationKey))
      {
        return false;
      }

      return _setup.Offline
        ? LicenseServer.ValidateOffline(_setup.ActivationKey, _setup.ComputerKey)
        : LicenseServer.Activate(_setup.ActivationKey, _setup.ComputerKey);
    }

    public string GetLicenseLogString(SetupDM _setup)
    {
      // Validates again on each call, so with Offline false every log line performs an online
      // activation.
      return string.Format("License: {0}, activation key {1}, {2} validation",
        IsLicenseValid(_setup) ? "valid" : "not valid",
        string.IsNullOrEmpty(_setup?.ActivationKey) ? "not set" : "set",
        _setup?.Offline == true ? "offline" : "online");
    }
  }
}
