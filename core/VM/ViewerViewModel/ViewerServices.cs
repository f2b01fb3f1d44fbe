using System;
using System.Collections.Generic;
using System.Linq;
using DM;

namespace VM.ViewerViewModel
{
  public enum DoseDrawing
  {
    NONE,
    COLORWASH,
    ISOLINES,
  }

  public enum Visibility
  {
    Visible,
    Collapsed,
  }

  public interface IWindowCenterWidth_VM
  {
    double WindowCenter { get; set; }

    double WindowWidth { get; set; }

    /// <summary>
    /// Back to the values of the current image.
    /// </summary>
    void ResetWindowCenterWidth();
  }

  /// <summary>
  /// The range of the frame slider: the slice indices.
  /// </summary>
  public class FrameSliderPosition
  {
    public double MinPosition { get; set; }

    public double MaxPosition { get; set; }
  }

  /// <summary>
  /// Screen points (pixels in the viewport) and patient points (mm) on the current slice. The
  /// slice fills the viewport at zoom 1, centred, then zoom and pan apply.
  /// </summary>
  public class CoordinateSystemServices
  {
    private readonly ImageView_VM mView;

    public CoordinateSystemServices(ImageView_VM _view)
    {
      mView = _view;
    }

    /// <summary>
    /// Pixels per millimetre.
    /// </summary>
    public double Scale
    {
      get
      {
        Image image = mView.CurrentImage;
        if (image == null || image.Columns == 0 || image.Rows == 0)
        {
          return mView.Zoom;
        }

        double fit = Math.Min(mView.ViewportWidth / (image.Columns * image.PixelSpacing[1]), mView.ViewportHeight / (image.Rows * image.PixelSpacing[0]));
        return (fit > 0 ? fit : 1) * mView.Zoom;
      }
    }

    /// <summary>
    /// The patient point at the centre of the slice; Image Position (Patient) is the centre of the first pixel.
    /// </summary>
    private (double X, double Y) Centre
    {
      get
      {
        Image image = mView.CurrentImage;
        return image == null ? (0, 0) : (image.Position[0] + (image.Columns - 1) * image.PixelSpacing[1] / 2, image.Position[1] + (image.Rows - 1) * image.PixelSpacing[0] / 2);
      }
    }

    public double[] ToPatient(double _x, double _y)
    {
      double scale = Scale;
      return new[]
      {
        Centre.X + (_x - mView.ViewportWidth / 2 - mView.PanX) / scale,
        Centre.Y + (_y - mView.ViewportHeight / 2 - mView.PanY) / scale,
        mView.CurrentImage?.Position[2] ?? 0,
      };
    }

    public double[] ToScreen(double _x, double _y)
    {
      double scale = Scale;
      return new[]
      {
        mView.ViewportWidth / 2 + mView.PanX + (_x - Centre.X) * scale,
        mView.ViewportHeight / 2 + mView.PanY + (_y - Centre.Y) * scale,
      };
    }
  }

  public class DoseServices : ViewModelBase
  {
    private readonly ImageView_VM mView;
    private DoseDrawing mDoseDrawing;

    public DoseServices(ImageView_VM _view, DoseDrawing _dose_drawing)
    {
      mView = _view;
      mDoseDrawing = _dose_drawing;
    }

    public Dose Dose { get; set; }

    public bool IsDoseToDisplay
    {
      get { return Dose != null; }
    }

    public DoseDrawing DoseDrawing
    {
      get { return mDoseDrawing; }
      set { SetField(ref mDoseDrawing, value); }
    }

    /// <summary>
    /// The dose at a screen point of the current slice, null outside the grid.
    /// </summary>
    public double? GetDoseAt(double _x, double _y)
    {
      double[] point = mView.CoordinateSystemServices.ToPatient(_x, _y);
      return Dose?.GetDoseAt(point[0], point[1], point[2]);
    }
  }

  public class ROIServices : ViewModelBase
  {
    private readonly ImageView_VM mView;
    private bool mAreROIsVisible;
    private Visibility mROIListVisibility = Visibility.Collapsed;

    public ROIServices(ImageView_VM _view, bool _are_rois_visible)
    {
      mView = _view;
      mAreROIsVisible = _are_rois_visible;
    }

    public IList<ROI_VM> ROIs { get; set; } = new List<ROI_VM>();

    public bool AreROIsToDisplay
    {
      get { return ROIs.Count > 0; }
    }

    public bool AreROIsVisible
    {
      get { return mAreROIsVisible; }
      private set { SetField(ref mAreROIsVisible, value); }
    }

    public Visibility ROIListVisibility
    {
      get { return mROIListVisibility; }
      private set { SetField(ref mROIListVisibility, value); }
    }

    public void ChangeROIsVisibility(bool _visible)
    {
      AreROIsVisible = _visible;
      UpdateContours();
    }

    public void ToggleROIList()
    {
      ROIListVisibility = ROIListVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The contours of the current slice, as screen points.
    /// </summary>
    public void UpdateContours()
    {
      double z = mView.CurrentImage?.Position[2] ?? double.NaN;
      foreach (ROI_VM roi in ROIs)
      {
        roi.SliceContours = AreROIsVisible ? roi.GetContours(z) : new List<double[]>();
        roi.Points = roi.SliceContours.Select(contour => string.Join(" ", Enumerable.Range(0, contour.Length / 3).Select(i =>
        {
          double[] point = mView.CoordinateSystemServices.ToScreen(contour[3 * i], contour[3 * i + 1]);
          return FormattableString.Invariant($"{point[0]:0.##},{point[1]:0.##}");
        }))).ToList();
      }
    }
  }

  /// <summary>
  /// Finds the shown element under a point.
  /// </summary>
  public class ElementManager
  {
    private readonly ImageView_VM mView;

    public ElementManager(ImageView_VM _view)
    {
      mView = _view;
    }

    /// <summary>
    /// The ROI whose contour on the current slice passes nearest the screen point, within the
    /// tolerance (pixels); null when none does.
    /// </summary>
    public IPolyLines_VM GetPolyLineAt(double _x, double _y, double _tolerance = 4)
    {
      double[] point = mView.CoordinateSystemServices.ToPatient(_x, _y);
      double tolerance = _tolerance / mView.CoordinateSystemServices.Scale;

      return mView.ROIServices.ROIs
        .Select(roi => (Roi: roi, Distance: roi.SliceContours.Select(contour => Distance(contour, point[0], point[1])).DefaultIfEmpty(double.MaxValue).Min()))
        .Where(found => found.Distance <= tolerance)
        .OrderBy(found => found.Distance)
        .Select(found => found.Roi).FirstOrDefault();
    }

    /// <summary>
    /// The distance from the point to the closed polygon of x, y, z triplets.
    /// </summary>
    private static double Distance(double[] _contour, double _x, double _y)
    {
      int count = _contour.Length / 3;
      double best = double.MaxValue;
      for (int i = 0; i < count; i++)
      {
        int j = (i + 1) % count;
        double ax = _contour[3 * i], ay = _contour[3 * i + 1], bx = _contour[3 * j], by = _contour[3 * j + 1];
        double length = (bx - ax) * (bx - ax) + (by - ay) * (by - ay);
        double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((_x - ax) * (bx - ax) + (_y - ay) * (by - ay)) / length));
        double dx = ax + t * (bx - ax) - _x, dy = ay + t * (by - ay) - _y;
        best = Math.Min(best, Math.Sqrt(dx * dx + dy * dy));
      }

      return best;
    }
  }

  /// <summary>
  /// A text a tool shows in the tooltip.
  /// </summary>
  public interface ITooltipText
  {
    string TooltipText { get; }
  }

  public class ToolTip : ViewModelBase
  {
    private IEnumerable<ITooltipText> mInformation = new List<ITooltipText>();

    public void SetInformationToDisplay(IEnumerable<ITooltipText> _information)
    {
      mInformation = _information;
      Refresh();
    }

    /// <summary>
    /// The texts of the tools that have something to show.
    /// </summary>
    public IList<string> Texts
    {
      get { return mInformation.Select(info => info.TooltipText).Where(text => !string.IsNullOrEmpty(text)).ToList(); }
    }

    public void Refresh()
    {
      NotifyPropertyChanged(nameof(Texts));
    }
  }
}
