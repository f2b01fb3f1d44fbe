/*
 * Result codes where zero, eSuccess, means success and the later values count up from 1.
 */
namespace BLCommon
{
  public enum SettingsErrorNums
  {
    eSuccess = 0,
    eNoMemory,
    eObjectDisposed,
    eSecurity,
    eUnauthorized,
    eIOError,
  }
}
