using System;
using System.Collections.Generic;
using System.Linq;
using DM;

namespace VM.ViewerViewModel
{
  /// <summary>
  /// The contours of a ROI on the current slice.
  /// </summary>
  public interface IPolyLines_VM
  {
    string Name { get; }

    bool Highlighted { get; set; }
  }

  public class ROI_VM : ViewModelBase, IPolyLines_VM
  {
    private readonly ROI mROI;
    private bool mHighlighted;
    private IList<string> mPoints = new List<string>();

    public ROI_VM(ROI _roi)
    {
      mROI = _roi;
    }

    public string Name
    {
      get { return mROI.Name; }
    }

    public bool Highlighted
    {
      get { return mHighlighted; }
      set { SetField(ref mHighlighted, value); }
    }

    /// <summary>
    /// The contours of the current slice in patient millimetres.
    /// </summary>
    public IList<double[]> SliceContours { get; set; } = new List<double[]>();

    /// <summary>
    /// The same contours as screen points, "x,y x,y ...", one string a contour.
    /// </summary>
    public IList<string> Points
    {
      get { return mPoints; }
      set { SetField(ref mPoints, value); }
    }

    /// <summary>
    /// The contours lying on the slice at z, within half a millimetre; the contours prepared per
    /// slice serve when they are there.
    /// </summary>
    public IList<double[]> GetContours(double _z)
    {
      if (mROI.SliceContours != null)
      {
        return mROI.SliceContours.Where(slice => Math.Abs(slice.Key - _z) <= 0.5).SelectMany(slice => slice.Value).ToList();
      }

      return mROI.Contours.Where(contour => contour.Length >= 3 && Math.Abs(contour[2] - _z) <= 0.5).ToList();
    }
  }

  public interface IROIs_VM_BL
  {
    IList<ROI_VM> CreateROIs(StructureSet _structure_set);
  }

  public class ROIs_VM_BL : IROIs_VM_BL
  {
    public IList<ROI_VM> CreateROIs(StructureSet _structure_set)
    {
      return _structure_set?.ROIs.Select(roi => new ROI_VM(roi)).ToList() ?? new List<ROI_VM>();
    }
  }

  /// <summary>
  /// Dose values in the units of the plan's dose.
  /// </summary>
  public interface IUnitsConverter_VM
  {
    DoseUnits Units { get; set; }

    string Format(double _dose);
  }

  public class UnitsConverter_VM : IUnitsConverter_VM
  {
    public DoseUnits Units { get; set; }

    public string Format(double _dose)
    {
      return Units == DoseUnits.GY
        ? _dose.ToString("0.00", System.Globalization.CultureInfo.CurrentCulture) + " Gy"
        : _dose.ToString("0.0", System.Globalization.CultureInfo.CurrentCulture) + " %";
    }
  }

  /// <summary>
  /// An isoline as the isoline box edits it.
  /// </summary>
  public interface IIsoline_VM
  {
    double? Value { get; set; }

    IIsolineDM DataObject { get; }
  }

  public class Isoline_VM : ViewModelBase, IIsoline_VM
  {
    private double? mValue;

    public Isoline_VM(IIsolineDM _isoline)
    {
      DataObject = _isoline;
      mValue = _isoline.Value;
    }

    public double? Value
    {
      get { return mValue; }
      set { SetField(ref mValue, value); }
    }

    public IIsolineDM DataObject { get; }
  }
}
