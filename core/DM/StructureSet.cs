/*
 * Builds a read-only view of an RT structure set data set: its instance UID, the first referenced
 * frame of reference, the series named by the first referenced study, and the list of ROIs.
 * Contour points are grouped by ROI number from the contour sequence and attached to the ROI
 * definition with the same number.
 */
using System.Collections.Generic;
using System.Linq;
using Usuals;

namespace DM
{
  public class StructureSet : InstanceCounter<StructureSet>
  {
    public StructureSet(DicomDataSet _data_set)
    {
      SOPInstanceUID = _data_set.GetString(DicomDataSet.SOPInstanceUID);

      // Only the first referenced frame is read; when there is none, the frame of reference gets a
      // null UID and ReferencedSeriesUID stays null.
      DicomDataSet frame = _data_set.GetSequence(DicomDataSet.ReferencedFrameOfReferenceSequence).FirstOrDefault();
      FrameOfReference = new FrameOfReference(frame?.GetString(DicomDataSet.FrameOfReferenceUID));
      ReferencedSeriesUID = frame?.GetSequence(DicomDataSet.RTReferencedStudySequence).FirstOrDefault()
        ?.GetReferencedUID(DicomDataSet.RTReferencedSeriesSequence, DicomDataSet.SeriesInstanceUID);

      // Contour items with the same ROI number are merged: two items for ROI 3 holding 2 and 4
      // contours give ROI 3 six contours. A number with no contour item gets an empty list,
      // because a lookup returns an empty sequence for a missing key.
      var contours = _data_set.GetSequence(DicomDataSet.ROIContourSequence).ToLookup(
        item => item.GetInt(DicomDataSet.ReferencedROINumber),
        item => item.GetSequence(DicomDataSet.ContourSequence).Select(contour => contour.GetDoubles(DicomDataSet.ContourData)));

      ROIs = _data_set.GetSequence(DicomDataSet.StructureSetROISequence).Select(item => new ROI
      {
        Number = item.GetInt(DicomDataSet.ROINumber) ?? 0,
        Name = item.GetString(DicomDataSet.ROIName),
        Contours = contours[item.GetInt(DicomDataSet.ROINumber)].SelectMany(c => c).ToList(),
      }).ToList();
    }

    public string SOPInstanceUID { get; }

    public FrameOfReference FrameOfReference { get; }

    public string ReferencedSeriesUID { get; }

    public IReadOnlyList<ROI> ROIs { get; }
  }

  /// <summary>
  /// A region of interest: its contours are closed polygons of x, y, z triplets (mm).
  /// </summary>
  public class ROI
  {
    public int Number { get; set; }

    public string Name { get; set; }

    public IReadOnlyList<double[]> Contours { get; set; }

    /// <summary>
    /// The contours keyed by the z of their slice, once prepared for the viewer.
    /// </summary>
    public IReadOnlyDictionary<double, IReadOnlyList<double[]>> SliceContours { get; set; }
  }
}
