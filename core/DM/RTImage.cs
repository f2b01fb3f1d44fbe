/*
 * Holds an RT Image's instance UID and label from a data set; each is null when absent.
 */
using Usuals;

namespace DM
{
  public class RTImage : InstanceCounter<RTImage>
  {
    public RTImage(DicomDataSet _data_set)
    {
      SOPInstanceUID = _data_set.GetString(DicomDataSet.SOPInstanceUID);
      Label = _data_set.GetString(DicomDataSet.RTImageLabel);
    }

    public string SOPInstanceUID { get; }

    public string Label { get; }
  }
}
