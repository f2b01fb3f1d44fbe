/*
 * Data for dose isolines: each has an optional dose value, units and a color, and the setup holds
 * an observable list of isolines plus a separate live isoline. IsolineSetupDM is both the setup
 * and the factory that creates empty isolines; adding and removing go straight to the
 * ObservableCollection, so its observers see each change. The live isoline is created yellow and
 * is not in Isolines.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DM
{
  public enum DoseUnits
  {
    GY,
    RELATIVE,
  }

  /// <summary>
  /// A dose level drawn as a line; without a value it is not drawn.
  /// </summary>
  public interface IIsolineDM
  {
    double? Value { get; set; }

    DoseUnits Units { get; set; }

    Color Color { get; set; }
  }

  public interface IIsolineSetupDM
  {
    /// <summary>
    /// The isoline that follows the dose under the cursor.
    /// </summary>
    IIsolineDM LiveIsoline { get; }

    ObservableCollection<IIsolineDM> Isolines { get; }

    void AddIsoline(IIsolineDM _isoline);

    void RemoveIsoline(IIsolineDM _isoline);
  }

  public interface IIsolineSetupDMFactory
  {
    IIsolineDM CreateIsolineDM();
  }

  public class IsolineDM : IIsolineDM
  {
    public double? Value { get; set; }

    public DoseUnits Units { get; set; }

    public Color Color { get; set; }
  }

  public class IsolineSetupDM : IIsolineSetupDM, IIsolineSetupDMFactory
  {
    public IIsolineDM LiveIsoline { get; } = new IsolineDM { Color = Color.Yellow };

    public ObservableCollection<IIsolineDM> Isolines { get; } = new ObservableCollection<IIsolineDM>();

    public void AddIsoline(IIsolineDM _isoline)
    {
      Isolines.Add(_isoline);
    }

    public void RemoveIsoline(IIsolineDM _isoline)
    {
      // IsolineDM does not override Equals, so for it removal is by reference; an isoline not in
      // the list is ignored.
      Isolines.Remove(_isoline);
    }

    public IIsolineDM CreateIsolineDM()
    {
      // The new isoline has no value, units GY as the enum's first member, and a default empty
      // Color.
      return new IsolineDM();
    }
  }
}
