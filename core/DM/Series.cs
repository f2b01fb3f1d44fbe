/*
 * Builds a series from one slice's data set and an Image from each slice's data set; the series
 * has no images until SetImages is given them. Image replaces a missing or short position with the
 * origin and missing spacing with 1 mm, so every Image has three coordinates and two spacings.
 */
using System.Collections.Generic;
using System.Linq;
using Usuals;

namespace DM
{
  public class Series : InstanceCounter<Series>, ISeries
  {
    public Series(DicomDataSet _data_set)
    {
      // Holds the series instance UID, which every slice of the series carries, not a slice's own
      // UID.
      SOPInstanceUID = _data_set.GetString(DicomDataSet.SeriesInstanceUID);
      Modality = _data_set.GetString(DicomDataSet.Modality);
      SeriesNumber = _data_set.GetInt(DicomDataSet.SeriesNumber);
      FrameOfReference = new FrameOfReference(_data_set.GetString(DicomDataSet.FrameOfReferenceUID));
    }

    /// <summary>
    /// The series instance UID.
    /// </summary>
    public string SOPInstanceUID { get; }

    public string Modality { get; }

    public int? SeriesNumber { get; }

    public FrameOfReference FrameOfReference { get; }

    public IReadOnlyList<Image> Images { get; private set; } = new List<Image>();

    public void SetImages(IEnumerable<Image> _images)
    {
      // Sorts by z, which is safe because each Image has three coordinates; equal z keep their
      // input order, and the call replaces any earlier list.
      Images = _images.OrderBy(image => image.Position[2]).ToList();
    }
  }

  public class Image : InstanceCounter<Image>
  {
    public Image(DicomDataSet _data_set)
    {
      SOPInstanceUID = _data_set.GetString(DicomDataSet.SOPInstanceUID);
      Position = _data_set.GetDoubles(DicomDataSet.ImagePositionPatient);
      if (Position.Length < 3)
      {
        // A missing or short position becomes the origin (0, 0, 0).
        Position = new double[3];
      }
      PixelSpacing = _data_set.GetDoubles(DicomDataSet.PixelSpacing);
      if (PixelSpacing.Length < 2)
      {
        // Missing spacing defaults to 1 mm in both directions.
        PixelSpacing = new double[] { 1, 1 };
      }
      Rows = _data_set.GetInt(DicomDataSet.Rows) ?? 0;
      Columns = _data_set.GetInt(DicomDataSet.Columns) ?? 0;
      // Only the first of several window values is used; without any, the window is centre 40 and
      // width 400.
      WindowCenter = _data_set.GetDouble(DicomDataSet.WindowCenter) ?? 40;
      WindowWidth = _data_set.GetDouble(DicomDataSet.WindowWidth) ?? 400;
    }

    public string SOPInstanceUID { get; }

    /// <summary>
    /// The patient position (mm) of the first pixel.
    /// </summary>
    public double[] Position { get; }

    /// <summary>
    /// Row spacing, then column spacing (mm).
    /// </summary>
    public double[] PixelSpacing { get; }

    public int Rows { get; }

    public int Columns { get; }

    public double WindowCenter { get; }

    public double WindowWidth { get; }
  }
}
