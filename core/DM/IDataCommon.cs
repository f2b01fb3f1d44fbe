using System.Collections.Generic;

namespace DM
{
  /// <summary>
  /// An object of the data model read from a DICOM file.
  /// </summary>
  public interface IDataCommon
  {
    string SOPInstanceUID { get; }

    FrameOfReference FrameOfReference { get; }
  }

  /// <summary>
  /// An image series that can be opened in the viewer.
  /// </summary>
  public interface ISeries : IDataCommon
  {
    string Modality { get; }

    int? SeriesNumber { get; }

    /// <summary>
    /// The slices, ordered by their position along the patient's z axis.
    /// </summary>
    IReadOnlyList<Image> Images { get; }
  }

  /// <summary>
  /// A plan that can be opened in the viewer with its series, dose and structure set.
  /// </summary>
  public interface IPlan : IDataCommon
  {
    string Name { get; }

    StructureSet StructureSet { get; }

    ISeries Series { get; }

    IReadOnlyList<Dose> Doses { get; }
  }
}
