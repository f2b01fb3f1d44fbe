using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DM;
using Usuals;

namespace BL
{
  /// <summary>
  /// Prepares the ROI contours of a structure set for the viewer.
  /// </summary>
  public class RoiUpdater : InstanceCounter<RoiUpdater>
  {
    public Task UpdateAsync(StructureSet _structure_set)
    {
      return Task.Run(() =>
      {
        var services = new RoiCalculationServices();
        foreach (ROI roi in _structure_set.ROIs)
        {
          roi.SliceContours = services.GroupBySlice(roi.Contours);
        }
      });
    }
  }

  public class RoiCalculationServices : InstanceCounter<RoiCalculationServices>
  {
    /// <summary>
    /// Planar contours keyed by their z (mm), rounded to a hundredth of a millimetre.
    /// </summary>
    public IReadOnlyDictionary<double, IReadOnlyList<double[]>> GroupBySlice(IEnumerable<double[]> _contours)
    {
      return _contours.Where(contour => contour.Length >= 3)
        .GroupBy(contour => System.Math.Round(contour[2], 2))
        .ToDictionary(group => group.Key, group => (IReadOnlyList<double[]>)group.ToList());
    }
  }

  public class DVHUpdater : InstanceCounter<DVHUpdater>
  {
  }
}
