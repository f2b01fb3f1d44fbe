using System;
using BLCommon;
using Usuals;

namespace BL
{
  /// <summary>
  /// The warnings raised while the data are loaded.
  /// </summary>
  public class LoadingInformations
  {
    public event EventHandler<EventTools.ValueEventArgs<ErorrWarning>> WarningAdded;
  }
}
