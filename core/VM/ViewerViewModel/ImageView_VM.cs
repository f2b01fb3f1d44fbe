/*
 * Holds the viewer's state for a plan or series: the series and slice shown, zoom, pan and the
 * display window, plus the coordinate, dose, ROI and element services built around this instance.
 * Setting Plan picks the first dose, may switch the units converter, rebuilds the ROIs and then
 * sets CurrentSeries. Setting CurrentSeries resizes the slider and moves to the middle slice. Most
 * view changes end by asking ROIServices to recompute contours. The isoline list mirrors the
 * isoline setup's collection until Release unsubscribes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using BL;
using DM;
using VM.NewViewModel;

namespace VM.ViewerViewModel
{
  /// <summary>
  /// The viewer of a plan or a series: the current slice, zoom, pan, window and the services the
  /// tools use.
  /// </summary>
  public class ImageView_VM : ViewModelBase, IWindowCenterWidth_VM
  {
    #region Members

    private readonly IROIs_VM_BL mROIsBL;
    private readonly ICurrentPatientProvider mCurrentPatientProvider;
    private readonly IIsolineSetupDM mIsolineSetup;
    private bool mIsInitializing;
    private IPlan mPlan;
    private ISeries mCurrentSeries;
    private int mSliceIndex;
    /// <summary>
    /// Starts at 1, the same value ResetZoomPan returns to.
    /// </summary>
    private double mZoom = 1;
    private double mPanX;
    private double mPanY;
    private double mWindowCenter;
    private double mWindowWidth;

    #endregion

    #region Constructors

    /// <summary>
    /// The placeholder shown while a plan or series loads.
    /// </summary>
    public ImageView_VM()
    {
      // This constructor alone leaves the ROI logic, units converter, patient provider and isoline
      // setup null; the members that read them check for null.
      CoordinateSystemServices = new CoordinateSystemServices(this);
      DoseServices = new DoseServices(this, DoseDrawing.COLORWASH);
      ROIServices = new ROIServices(this, true);
      ElementManager = new ElementManager(this);
    }

    public ImageView_VM(DataFramework _data_framework, IROIs_VM_BL _rois_bl, IUnitsConverter_VM _units_converter, ICurrentPatientProvider _current_patient_provider)
      : this()
    {
      mROIsBL = _rois_bl;
      UnitsConverter = _units_converter;
      mCurrentPatientProvider = _current_patient_provider;
      // Dose drawing and ROI visibility start from the saved setup; the dose drawing value is cast
      // to DoseDrawing.
      DoseServices.DoseDrawing = (DoseDrawing)_data_framework.SetupBL.GetDoseDrawing();
      ROIServices.ChangeROIsVisibility(_data_framework.SetupBL.GetROIsVisible());

      mIsolineSetup = _data_framework.IsolineSetupDM;
      mIsolineSetup.Isolines.CollectionChanged += Isolines_CollectionChanged;
      // Called once by hand so Isolines is filled before the setup's collection ever changes.
      Isolines_CollectionChanged(null, null);
    }

    #endregion

    #region Data

    public bool IsInitializing
    {
      get { return mIsInitializing; }
      private set { SetField(ref mIsInitializing, value); }
    }

    public void SetInitializingState()
    {
      IsInitializing = true;
    }

    /// <summary>
    /// Setting a plan shows its series, its first dose and its ROIs.
    /// </summary>
    public IPlan Plan
    {
      get { return mPlan; }
      set
      {
        mPlan = value;
        DoseServices.Dose = value?.Doses.FirstOrDefault();
        // Units are parsed case-insensitively from the dose's units text; with no dose or an
        // unknown text the converter keeps its previous units.
        if (UnitsConverter != null && Enum.TryParse(DoseServices.Dose?.Units, true, out DoseUnits units))
        {
          UnitsConverter.Units = units;
        }
        // Without a ROI logic the previous ROI list is kept.
        ROIServices.ROIs = mROIsBL?.CreateROIs(value?.StructureSet) ?? ROIServices.ROIs;
        // The series is set last, so the slice move and its contour update run after the new ROIs
        // are in place.
        CurrentSeries = value?.Series;
        NotifyPropertyChanged();
      }
    }

    public ISeries CurrentSeries
    {
      get { return mCurrentSeries; }
      set
      {
        mCurrentSeries = value;
        int count = value?.Images.Count ?? 0;
        // The slider spans 0 to count minus 1, for example 0 to 119 for 120 images; an empty or
        // null series gives 0 to 0.
        FrameSliderPosition = new FrameSliderPosition { MinPosition = 0, MaxPosition = Math.Max(0, count - 1) };
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(FrameSliderPosition));
        // Integer division picks the middle slice: 120 images give 60, and 1 image gives 0.
        SliceIndex = count / 2;
      }
    }

    public FrameSliderPosition FrameSliderPosition { get; private set; }

    /// <summary>
    /// The slice shown, kept within the series.
    /// </summary>
    public int SliceIndex
    {
      get { return mSliceIndex; }
      set
      {
        int count = CurrentSeries?.Images.Count ?? 0;
        // Clamps into 0 to count minus 1, so scrolling past either end stays on the end slice;
        // with no images Min gives -1 and Max lifts it to 0.
        mSliceIndex = Math.Max(0, Math.Min(count - 1, value));
        NotifyPropertyChanged();
        NotifyPropertyChanged(nameof(CurrentImage));
        ROIServices.UpdateContours();
      }
    }

    public Image CurrentImage
    {
      // Guards the empty series, where index 0 would be out of range.
      get { return CurrentSeries != null && CurrentSeries.Images.Count > 0 ? CurrentSeries.Images[mSliceIndex] : null; }
    }

    public PatientVM CurrentPatient
    {
      get { return mCurrentPatientProvider?.OpenedPatient; }
    }

    public string CurrentPatientDICOMName
    {
      get { return CurrentPatient?.Name; }
    }

    public ObservableCollection<IIsoline_VM> Isolines { get; } = new ObservableCollection<IIsoline_VM>();

    #endregion

    #region Services

    public CoordinateSystemServices CoordinateSystemServices { get; }

    public DoseServices DoseServices { get; }

    public ROIServices ROIServices { get; }

    public ElementManager ElementManager { get; }

    public ToolTip ToolTip { get; } = new ToolTip();

    public ObservableCollection<object> Tool_VMList { get; } = new ObservableCollection<object>();

    public IUnitsConverter_VM UnitsConverter { get; }

    #endregion

    #region View

    public double ViewportWidth { get; private set; }

    public double ViewportHeight { get; private set; }

    public double Zoom
    {
      get { return mZoom; }
      private set { SetField(ref mZoom, value); }
    }

    public double PanX
    {
      get { return mPanX; }
      private set { SetField(ref mPanX, value); }
    }

    public double PanY
    {
      get { return mPanY; }
      private set { SetField(ref mPanY, value); }
    }

    public double WindowCenter
    {
      get { return mWindowCenter; }
      set { SetField(ref mWindowCenter, value); }
    }

    public double WindowWidth
    {
      get { return mWindowWidth; }
      // Width is held at 1 or more; 0 or a negative value becomes 1.
      set { SetField(ref mWindowWidth, Math.Max(1, value)); }
    }

    public void SetViewPort(double _width, double _height)
    {
      ViewportWidth = _width;
      ViewportHeight = _height;
      ROIServices.UpdateContours();
    }

    public void ScrollSliceUp()
    {
      SliceIndex++;
    }

    public void ScrollSliceDown()
    {
      SliceIndex--;
    }

    /// <summary>
    /// Zooms by the factor about the screen point, which keeps its patient point.
    /// </summary>
    public void ZoomAt(double _factor, double _x, double _y)
    {
      // Takes the patient point under the screen point at the old zoom, then pans by the gap
      // between that screen point and where the patient point is drawn at the new zoom.
      double[] point = CoordinateSystemServices.ToPatient(_x, _y);
      // Zoom never drops below 0.1; for example 0.15 times 0.5 gives 0.1, not 0.075.
      Zoom = Math.Max(0.1, Zoom * _factor);
      double[] moved = CoordinateSystemServices.ToScreen(point[0], point[1]);
      Pan(_x - moved[0], _y - moved[1]);
    }

    public void Pan(double _dx, double _dy)
    {
      PanX += _dx;
      PanY += _dy;
      ROIServices.UpdateContours();
    }

    /// <summary>
    /// A touch gesture: zoom about its origin, then move by its translation.
    /// </summary>
    public void ApplyZoomPan(double _scale, double _origin_x, double _origin_y, double _dx, double _dy)
    {
      ZoomAt(_scale, _origin_x, _origin_y);
      // Zoom comes first, so the translation is added to the view after recentring.
      Pan(_dx, _dy);
    }

    public void ResetZoomPan()
    {
      Zoom = 1;
      PanX = 0;
      PanY = 0;
      ROIServices.UpdateContours();
    }

    public void ResetWindowCenterWidth()
    {
      // Without a current image the window falls back to center 40 and width 400.
      WindowCenter = CurrentImage?.WindowCenter ?? 40;
      WindowWidth = CurrentImage?.WindowWidth ?? 400;
    }

    /// <summary>
    /// Back to the middle slice, no zoom or pan, and the image's window.
    /// </summary>
    public void Reset()
    {
      // The slice is reset before the window, so ResetWindowCenterWidth reads the middle slice's
      // image.
      SliceIndex = (CurrentSeries?.Images.Count ?? 0) / 2;
      ResetZoomPan();
      ResetWindowCenterWidth();
      // Clears the flag set by SetInitializingState, ending the placeholder state.
      IsInitializing = false;
    }

    public void ChangeDoseDrawing(DoseDrawing _dose_drawing)
    {
      DoseServices.DoseDrawing = _dose_drawing;
    }

    /// <summary>
    /// Stops following the isoline setup.
    /// </summary>
    public void Release()
    {
      if (mIsolineSetup != null)
      {
        // Removing the handler stops the setup's collection from referring to this view model.
        mIsolineSetup.Isolines.CollectionChanged -= Isolines_CollectionChanged;
      }
    }

    private void Isolines_CollectionChanged(object _sender, NotifyCollectionChangedEventArgs _e)
    {
      // Rebuilds the whole list on any change and ignores the event arguments, so the null
      // arguments passed by the constructor work too.
      Isolines.Clear();
      foreach (IIsolineDM isoline in mIsolineSetup.Isolines)
      {
        Isolines.Add(new Isoline_VM(isoline));
      }
    }

    #endregion
  }
}
