/*
 * Builds an RT plan from a data set: its UIDs, label and name, the referenced structure set UID,
 * and one object per beam and application setup item. StructureSet, Series and Doses are set
 * afterwards by other code; Doses starts as an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Usuals;

namespace DM
{
  public class Plan : InstanceCounter<Plan>, IPlan
  {
    public Plan(DicomDataSet _data_set)
    {
      SOPInstanceUID = _data_set.GetString(DicomDataSet.SOPInstanceUID);
      Label = _data_set.GetString(DicomDataSet.RTPlanLabel);
      // The name falls back to the label, and both may be null.
      Name = _data_set.GetString(DicomDataSet.RTPlanName) ?? Label;
      FrameOfReference = new FrameOfReference(_data_set.GetString(DicomDataSet.FrameOfReferenceUID));
      // Taken from the first item of the referenced structure set sequence; null when there is
      // none.
      ReferencedStructureSetUID = _data_set.GetReferencedUID(DicomDataSet.ReferencedStructureSetSequence);
      // One Beam per sequence item; a missing sequence gives an empty list.
      Beams = _data_set.GetSequence(DicomDataSet.BeamSequence).Select(item => new Beam(item)).ToList();
      ApplicationSetups = _data_set.GetSequence(DicomDataSet.ApplicationSetupSequence).Select(item => new ApplicationSetup(item)).ToList();
    }

    public string SOPInstanceUID { get; }

    public string Label { get; }

    public string Name { get; }

    public FrameOfReference FrameOfReference { get; }

    public string ReferencedStructureSetUID { get; }

    public IReadOnlyList<Beam> Beams { get; }

    public IReadOnlyList<ApplicationSetup> ApplicationSetups { get; }

    public StructureSet StructureSet { get; set; }

    public ISeries Series { get; set; }

    public IReadOnlyList<Dose> Doses { get; set; } = new List<Dose>();
  }

  public class Beam : InstanceCounter<Beam>
  {
    public Beam(DicomDataSet _item)
    {
      Name = _item.GetString(DicomDataSet.BeamName);
    }

    public string Name { get; }
  }

  /// <summary>
  /// A brachytherapy application setup.
  /// </summary>
  public class ApplicationSetup : InstanceCounter<ApplicationSetup>
  {
    public ApplicationSetup(DicomDataSet _item)
    {
      Name = _item.GetString(DicomDataSet.ApplicationSetupName);
    }

    public string Name { get; }
  }
}
