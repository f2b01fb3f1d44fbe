namespace BLCommon
{
  /// <summary>
  /// Warnings raised while the data are loaded.
  /// </summary>
  public enum ErorrWarning
  {
    SERVERLESS,
  }
}
