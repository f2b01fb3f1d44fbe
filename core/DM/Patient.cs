/*
 * Reads the patient ID, name and study date and time from a data set into display values; a
 * missing ID or name becomes an empty string.
 */
using System;
using System.Globalization;
using Usuals;

namespace DM
{
  public class Patient : InstanceCounter<Patient>
  {
    public Patient(DicomDataSet _data_set)
    {
      ID = _data_set.GetString(DicomDataSet.PatientID) ?? string.Empty;
      // Person names separate their components by carets.
      Name = (_data_set.GetString(DicomDataSet.PatientName) ?? string.Empty).Replace('^', ' ').Trim();

      string date = _data_set.GetString(DicomDataSet.StudyDate);
      // The time is padded or cut to six digits: "0930" gives "093000" and "093015.123" gives
      // "093015"; a missing time gives midnight.
      string time = (_data_set.GetString(DicomDataSet.StudyTime) ?? string.Empty).PadRight(6, '0').Substring(0, 6);
      // A missing or malformed date leaves DisplayDateTime null.
      if (DateTime.TryParseExact(date + time, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime display))
      {
        DisplayDateTime = display;
      }
    }

    public string ID { get; }

    public string Name { get; }

    public DateTime? DisplayDateTime { get; }
  }
}
