/*
 * Tests of ImageView_VM on the plan that OpeningTests opens: slice scrolling, zoom, pan and reset,
 * dose lookup and dose drawing modes, and ROI display and hit testing. OpenPlan sets the plan,
 * resets the view, waits for the structure set's extra data and only then sets the viewport. Every
 * pixel figure rests on the 200 x 200 viewport at 10 pixels a millimetre, so pixel (100, 100) is
 * the patient origin.
 */
using System.Collections.Generic;
using System.Linq;
using BL;
using DM;
using Usuals;
using VM;
using VM.ViewerViewModel;
using Xunit;

namespace Core.Tests
{
  public class ViewerTests
  {
    /// <summary>
    /// The viewer of the patient's plan as App.CreateNewImageViewerViewModel builds it, in a
    /// 200 x 200 viewport: 10 pixels a millimetre, patient point (0, 0) at the centre.
    /// </summary>
    private static ImageView_VM OpenPlan()
    {
      DataFramework framework = OpeningTests.PopulatedFramework(out long patient);
      var plan = OpeningTests.Open(framework, patient, "Plan") as IPlan;

      var view = new ImageView_VM(framework, new ROIs_VM_BL(), new UnitsConverter_VM(), null);
      view.Plan = plan;
      view.Reset();
      // Wait blocks until the data is loaded, so ROI contours exist before a test reads them.
      framework.PopulateAdditionalData(plan.StructureSet).Wait();
      view.SetViewPort(200, 200);
      return view;
    }

    [Fact]
    public void ScrollingStaysWithinTheSeries()
    {
      ImageView_VM view = OpenPlan();

      // From index 1, two scrolls up reach z 5 and three scrolls down reach index 0, so scrolling
      // stops at either end instead of wrapping.
      Assert.Equal(1, view.SliceIndex);
      Assert.Equal(2, view.FrameSliderPosition.MaxPosition);
      view.ScrollSliceUp();
      view.ScrollSliceUp();
      Assert.Equal(5, view.CurrentImage.Position[2]);
      view.ScrollSliceDown();
      view.ScrollSliceDown();
      view.ScrollSliceDown();
      Assert.Equal(0, view.SliceIndex);
    }

    [Fact]
    public void ZoomKeepsThePointAndResetRestoresTheView()
    {
      ImageView_VM view = OpenPlan();
      // The centre maps to x 0 and y 0, and z is that of the current slice, 2.5.
      Assert.Equal(new[] { 0.0, 0.0, 2.5 }, view.CoordinateSystemServices.ToPatient(100, 100));

      double[] before = view.CoordinateSystemServices.ToPatient(150, 60);
      // The scale doubles from 10 to 20 pixels a millimetre while the point under pixel (150, 60)
      // stays fixed.
      view.ZoomAt(2, 150, 60);
      Assert.Equal(before, view.CoordinateSystemServices.ToPatient(150, 60));
      Assert.Equal(20, view.CoordinateSystemServices.Scale);

      view.Pan(20, 0);
      // At 20 pixels a millimetre a pan of 20 pixels is 1 mm, so x under the same pixel falls by
      // exactly 1.
      Assert.Equal(before[0] - 1, view.CoordinateSystemServices.ToPatient(150, 60)[0], 6);

      view.WindowCenter = 500;
      // Reset brings back the first mapping and the default window of centre 50 and width 350,
      // undoing the window centre of 500.
      view.Reset();
      Assert.Equal(new[] { 0.0, 0.0, 2.5 }, view.CoordinateSystemServices.ToPatient(100, 100));
      Assert.Equal(50, view.WindowCenter);
      Assert.Equal(350, view.WindowWidth);
    }

    [Fact]
    public void TheDoseUnderAPointIsTheNearestVoxelScaled()
    {
      ImageView_VM view = OpenPlan();

      Assert.True(view.DoseServices.IsDoseToDisplay);
      // Pixel (100, 140) is 40 pixels, or 4 mm, from the centre, and the dose there reads 1.1;
      // pixel (0, 0) has no dose at all.
      Assert.Equal(1.1, view.DoseServices.GetDoseAt(100, 140).Value, 6);
      Assert.Null(view.DoseServices.GetDoseAt(0, 0));
      // Commas are replaced so the check holds under cultures that write decimals with a comma.
      Assert.Equal("1.10 Gy", view.UnitsConverter.Format(1.1).Replace(',', '.'));

      Assert.Equal(DoseDrawing.COLORWASH, view.DoseServices.DoseDrawing);
      // Each toggle moves one step: COLORWASH, then ISOLINES, then NONE.
      view.ChangeDoseDrawing(view.DoseServices.DoseDrawing.ToggleState<DoseDrawing>());
      Assert.Equal(DoseDrawing.ISOLINES, view.DoseServices.DoseDrawing);
      view.ChangeDoseDrawing(view.DoseServices.DoseDrawing.ToggleState<DoseDrawing>());
      Assert.Equal(DoseDrawing.NONE, view.DoseServices.DoseDrawing);
    }

    [Fact]
    public void ROIsShowOnTheirSliceAndThePolylineUnderAPointIsFound()
    {
      ImageView_VM view = OpenPlan();
      ROI_VM ptv = view.ROIServices.ROIs.Single();

      Assert.True(view.ROIServices.AreROIsToDisplay);
      // Points holds the contour in viewport pixels: 100,100 is the origin and 140,140 is 4 mm
      // along each axis.
      Assert.Equal(new[] { "100,100 140,100 140,140" }, ptv.Points);
      // Pixel (120, 101) lies one pixel off the segment from (100, 100) to (140, 100), so the hit
      // test finds the ROI; (180, 180) lies far from every segment.
      Assert.Same(ptv, view.ElementManager.GetPolyLineAt(120, 101));
      Assert.Null(view.ElementManager.GetPolyLineAt(180, 180));

      view.ScrollSliceUp();
      // The next slice has no contour of this ROI, so no points are drawn there.
      Assert.Empty(ptv.Points);
      view.ScrollSliceDown();

      view.ROIServices.ToggleROIList();
      Assert.Equal(Visibility.Visible, view.ROIServices.ROIListVisibility);
      view.ROIServices.ChangeROIsVisibility(false);
      // Hiding the ROIs empties their points, and the hit test then finds nothing, even at a point
      // that hit before.
      Assert.Empty(ptv.Points);
      Assert.Null(view.ElementManager.GetPolyLineAt(120, 101));
    }
  }
}
