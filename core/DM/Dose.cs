/*
 * Builds a dose grid from an RT Dose data set and looks up the dose at a patient point. The
 * constructor reads UIDs, units, scaling, geometry and pixel bytes, with defaults for missing
 * values; GetDoseAt maps x and y to the nearest column and row, z to the nearest frame offset, and
 * reads one unsigned voxel of 16 or 32 bits. Nothing changes after construction.
 */
using System;
using System.Linq;
using Usuals;

namespace DM
{
  /// <summary>
  /// A dose grid of axial frames.
  /// </summary>
  public class Dose : InstanceCounter<Dose>
  {
    /// <summary>
    /// Raw little endian voxels, frame after frame and row after row; null when the data set has no
    /// pixel data.
    /// </summary>
    private readonly byte[] mPixelData;

    public Dose(DicomDataSet _data_set)
    {
      SOPInstanceUID = _data_set.GetString(DicomDataSet.SOPInstanceUID);
      ReferencedPlanUID = _data_set.GetReferencedUID(DicomDataSet.ReferencedRTPlanSequence);
      FrameOfReference = new FrameOfReference(_data_set.GetString(DicomDataSet.FrameOfReferenceUID));
      Units = _data_set.GetString(DicomDataSet.DoseUnits);
      // Without a scaling factor the raw voxel values are taken as the dose.
      DoseGridScaling = _data_set.GetDouble(DicomDataSet.DoseGridScaling) ?? 1;
      Position = _data_set.GetDoubles(DicomDataSet.ImagePositionPatient);
      PixelSpacing = _data_set.GetDoubles(DicomDataSet.PixelSpacing);
      Rows = _data_set.GetInt(DicomDataSet.Rows) ?? 0;
      Columns = _data_set.GetInt(DicomDataSet.Columns) ?? 0;
      BitsAllocated = _data_set.GetInt(DicomDataSet.BitsAllocated) ?? 16;
      GridFrameOffsets = _data_set.GetDoubles(DicomDataSet.GridFrameOffsetVector);
      int frames = _data_set.GetInt(DicomDataSet.NumberOfFrames) ?? 1;
      // A missing offset vector, or one whose count differs from the frame count, is replaced by
      // zeros, one per frame.
      if (GridFrameOffsets.Length != frames)
      {
        GridFrameOffsets = new double[frames];
      }
      mPixelData = _data_set.GetBytes(DicomDataSet.PixelData);
    }

    public string SOPInstanceUID { get; }

    public string ReferencedPlanUID { get; }

    public FrameOfReference FrameOfReference { get; }

    /// <summary>
    /// GY or RELATIVE.
    /// </summary>
    public string Units { get; }

    public double DoseGridScaling { get; }

    public double[] Position { get; }

    /// <summary>
    /// Row spacing, then column spacing (mm).
    /// </summary>
    public double[] PixelSpacing { get; }

    public int Rows { get; }

    public int Columns { get; }

    public int BitsAllocated { get; }

    /// <summary>
    /// The z offset of each frame from the first one (mm).
    /// </summary>
    public double[] GridFrameOffsets { get; }

    /// <summary>
    /// The dose at a patient point: the nearest voxel's value times DoseGridScaling, or null
    /// outside the grid.
    /// </summary>
    public double? GetDoseAt(double _x, double _y, double _z)
    {
      if (mPixelData == null || Position.Length < 3 || PixelSpacing.Length < 2 || GridFrameOffsets.Length == 0)
      {
        return null;
      }

      // x uses the column spacing PixelSpacing[1] and y the row spacing PixelSpacing[0]: with
      // Position[0] = -100, spacing 2.5 and x = -95, column is 2. Math.Round rounds a half to the
      // even neighbour.
      int column = (int)Math.Round((_x - Position[0]) / PixelSpacing[1]);
      int row = (int)Math.Round((_y - Position[1]) / PixelSpacing[0]);
      double z = _z - Position[2];
      // The frame whose offset is nearest to z; on a tie the lower index wins, since OrderBy is
      // stable.
      int frame = Enumerable.Range(0, GridFrameOffsets.Length).OrderBy(i => Math.Abs(GridFrameOffsets[i] - z)).First();
      // Frame spacing is taken from the first two offsets only; a single frame gives 0.
      double frame_spacing = GridFrameOffsets.Length > 1 ? Math.Abs(GridFrameOffsets[1] - GridFrameOffsets[0]) : 0;

      // z must lie within half a frame spacing of the chosen frame, so with one frame, or all
      // offsets zero, only an exact match is accepted.
      if (column < 0 || column >= Columns || row < 0 || row >= Rows || Math.Abs(GridFrameOffsets[frame] - z) > frame_spacing / 2)
      {
        return null;
      }

      int bytes = BitsAllocated / 8;
      // Worked index: frame 1, 10 rows, 20 columns, row 3, column 4, 2 bytes: ((1*10+3)*20+4)*2 =
      // 528.
      int index = ((frame * Rows + row) * Columns + column) * bytes;
      if (index + bytes > mPixelData.Length)
      {
        return null;
      }

      // Any size other than 4 bytes is read as 16 bits.
      double value = bytes == 4 ? BitConverter.ToUInt32(mPixelData, index) : BitConverter.ToUInt16(mPixelData, index);
      return value * DoseGridScaling;
    }
  }
}
