/*
 * Parses a DICOM Part 10 file from a byte array into per-tag raw values, VRs and nested item
 * lists, then decodes those values on demand as strings, numbers or sequences. Read checks the
 * "DICM" marker, reads the group 0002 meta elements in explicit VR to get the transfer syntax,
 * then parses the rest of the buffer in explicit or implicit VR. ReadElements, ReadElement and
 * ReadSequence call each other recursively: each sequence item becomes a child DicomDataSet filled
 * by ReadElements until its length runs out or an item delimitation ends it. Values stay raw
 * bytes, and the getters decode them by the VR recorded for the tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DM
{
  /// <summary>
  /// The attributes of a DICOM Part 10 file, or of one item of a sequence. Only little endian
  /// transfer syntaxes are read, with explicit or implicit VR.
  /// </summary>
  public class DicomDataSet
  {
    #region Tags

    /// <summary>
    /// Each tag packs the group in the high 16 bits and the element in the low 16, as ReadTag
    /// builds it.
    /// </summary>
    public const uint SOPClassUID = 0x00080016;
    public const uint SOPInstanceUID = 0x00080018;
    public const uint StudyDate = 0x00080020;
    public const uint StudyTime = 0x00080030;
    public const uint Modality = 0x00080060;
    public const uint PatientName = 0x00100010;
    public const uint PatientID = 0x00100020;
    public const uint SeriesInstanceUID = 0x0020000E;
    public const uint SeriesNumber = 0x00200011;
    public const uint ImagePositionPatient = 0x00200032;
    public const uint FrameOfReferenceUID = 0x00200052;
    public const uint NumberOfFrames = 0x00280008;
    public const uint Rows = 0x00280010;
    public const uint Columns = 0x00280011;
    public const uint PixelSpacing = 0x00280030;
    public const uint BitsAllocated = 0x00280100;
    public const uint WindowCenter = 0x00281050;
    public const uint WindowWidth = 0x00281051;
    public const uint RTImageLabel = 0x30020002;
    public const uint DoseUnits = 0x30040002;
    public const uint GridFrameOffsetVector = 0x3004000C;
    public const uint DoseGridScaling = 0x3004000E;
    public const uint ReferencedFrameOfReferenceSequence = 0x30060010;
    public const uint RTReferencedStudySequence = 0x30060012;
    public const uint RTReferencedSeriesSequence = 0x30060014;
    public const uint StructureSetROISequence = 0x30060020;
    public const uint ROINumber = 0x30060022;
    public const uint ROIName = 0x30060026;
    public const uint ROIContourSequence = 0x30060039;
    public const uint ContourSequence = 0x30060040;
    public const uint ContourData = 0x30060050;
    public const uint ReferencedROINumber = 0x30060084;
    public const uint RTPlanLabel = 0x300A0002;
    public const uint RTPlanName = 0x300A0003;
    public const uint BeamSequence = 0x300A00B0;
    public const uint BeamName = 0x300A00C2;
    public const uint ApplicationSetupSequence = 0x300A0230;
    public const uint ApplicationSetupName = 0x300A0236;
    public const uint ReferencedRTPlanSequence = 0x300C0002;
    public const uint ReferencedStructureSetSequence = 0x300C0060;
    public const uint ReferencedSOPInstanceUID = 0x00081155;
    public const uint PixelData = 0x7FE00010;

    private const uint mTransferSyntaxUID = 0x00020010;
    /// <summary>
    /// Ends an item of undefined length; it is followed by a 4-byte zero length, 8 bytes in all.
    /// </summary>
    private const uint mItemDelimitation = 0xFFFEE00D;
    /// <summary>
    /// Ends a sequence of undefined length.
    /// </summary>
    private const uint mSequenceDelimitation = 0xFFFEE0DD;
    private const uint mUndefinedLength = 0xFFFFFFFF;

    public const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
    public const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";

    /// <summary>
    /// The VRs the data need where the file does not name them (implicit VR).
    /// </summary>
    private static readonly Dictionary<uint, string> mImplicitVRs = new Dictionary<uint, string>
    {
      { Rows, "US" }, { Columns, "US" }, { BitsAllocated, "US" }, { PixelData, "OW" },
      { ReferencedFrameOfReferenceSequence, "SQ" }, { RTReferencedStudySequence, "SQ" },
      { RTReferencedSeriesSequence, "SQ" }, { StructureSetROISequence, "SQ" }, { ROIContourSequence, "SQ" },
      { ContourSequence, "SQ" }, { BeamSequence, "SQ" }, { ApplicationSetupSequence, "SQ" },
      { ReferencedRTPlanSequence, "SQ" }, { ReferencedStructureSetSequence, "SQ" },
    };

    /// <summary>
    /// In explicit VR these VRs have two reserved bytes after the VR and then a 4-byte length; all
    /// other VRs have a 2-byte length right after the VR.
    /// </summary>
    private static readonly string[] mLongVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

    #endregion

    #region Members

    /// <summary>
    /// Keyed by tag, so a repeated tag overwrites the earlier one; every tag in mValues or
    /// mSequences also has an entry here.
    /// </summary>
    private readonly Dictionary<uint, string> mVRs = new Dictionary<uint, string>();
    private readonly Dictionary<uint, byte[]> mValues = new Dictionary<uint, byte[]>();
    private readonly Dictionary<uint, List<DicomDataSet>> mSequences = new Dictionary<uint, List<DicomDataSet>>();

    #endregion

    #region Reading

    /// <summary>
    /// Reads a DICOM Part 10 file. Returns null when the file is no DICOM file, and throws
    /// NotSupportedException for a transfer syntax other than the two little endian ones.
    /// </summary>
    public static DicomDataSet Read(string _path)
    {
      byte[] data = File.ReadAllBytes(_path);
      // A 128-byte preamble comes first and "DICM" fills bytes 128 to 131, so the meta elements
      // start at 132.
      if (data.Length < 132 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
      {
        return null;
      }

      var meta = new DicomDataSet();
      int position = 132;
      // Meta elements are read while the little endian group number is 0x0002; they are always
      // explicit VR, hence the true argument.
      while (position + 4 <= data.Length && BitConverter.ToUInt16(data, position) == 0x0002)
      {
        position = meta.ReadElement(data, position, true);
      }

      // GetString strips the trailing NUL that pads a UID to even length, so the comparison
      // matches.
      string syntax = meta.GetString(mTransferSyntaxUID);
      if (syntax != ExplicitVRLittleEndian && syntax != ImplicitVRLittleEndian)
      {
        // A meta header without a transfer syntax gives a null syntax and throws here as well.
        throw new NotSupportedException("Transfer syntax " + syntax + " is not supported: " + _path);
      }

      var data_set = new DicomDataSet();
      data_set.ReadElements(data, position, data.Length, syntax == ExplicitVRLittleEndian);
      return data_set;
    }

    /// <summary>
    /// Reads elements until _end or an item delimitation and returns the position after the
    /// delimitation, or where reading stopped; fewer than 8 remaining bytes are left unread.
    /// </summary>
    private int ReadElements(byte[] _data, int _position, int _end, bool _explicit)
    {
      while (_position + 8 <= _end)
      {
        uint tag = ReadTag(_data, _position);
        if (tag == mItemDelimitation)
        {
          return _position + 8;
        }

        _position = ReadElement(_data, _position, _explicit);
      }

      return _position;
    }

    private int ReadElement(byte[] _data, int _position, bool _explicit)
    {
      uint tag = ReadTag(_data, _position);
      string vr;
      uint length;
      _position += 4;

      if (_explicit)
      {
        vr = Encoding.ASCII.GetString(_data, _position, 2);
        // Worked layout: for "OB" the VR is at bytes 4-5 after the tag start, 6-7 are reserved,
        // the length is at 8-11 and the value starts at 12; for "US" the length is at 6-7 and the
        // value starts at 8.
        if (mLongVRs.Contains(vr))
        {
          length = BitConverter.ToUInt32(_data, _position + 4);
          _position += 8;
        }
        else
        {
          length = BitConverter.ToUInt16(_data, _position + 2);
          _position += 4;
        }
      }
      else
      {
        // Implicit VR has a 4-byte length right after the tag and no VR, so the VR comes from
        // mImplicitVRs.
        length = BitConverter.ToUInt32(_data, _position);
        _position += 4;
        // An element of undefined length in implicit VR is a sequence.
        if (!mImplicitVRs.TryGetValue(tag, out vr))
        {
          // Unknown tags of defined length become "UN", which the numeric getters decode as text.
          vr = length == mUndefinedLength ? "SQ" : "UN";
        }
      }

      // The VR is stored before branching so that sequences have one too.
      mVRs[tag] = vr;
      if (vr == "SQ")
      {
        return ReadSequence(tag, _data, _position, length, _explicit);
      }

      if (length == mUndefinedLength)
      {
        throw new NotSupportedException("Encapsulated values are not supported");
      }

      var value = new byte[length];
      // The length was read from the file; a length past the end of _data makes the copy throw.
      Array.Copy(_data, _position, value, 0, (int)length);
      mValues[tag] = value;
      return _position + (int)length;
    }

    /// <summary>
    /// Each item header is a tag and a 4-byte length; only the sequence delimitation tag is
    /// checked, and any other tag starts an item. A sequence of undefined length is bounded by the
    /// end of the buffer.
    /// </summary>
    private int ReadSequence(uint _tag, byte[] _data, int _position, uint _length, bool _explicit)
    {
      var items = new List<DicomDataSet>();
      mSequences[_tag] = items;
      int end = _length == mUndefinedLength ? _data.Length : _position + (int)_length;

      while (_position + 8 <= end)
      {
        uint tag = ReadTag(_data, _position);
        uint item_length = BitConverter.ToUInt32(_data, _position + 4);
        _position += 8;
        if (tag == mSequenceDelimitation)
        {
          break;
        }

        var item = new DicomDataSet();
        items.Add(item);
        // An item of undefined length may run to the sequence's end and stops at its item
        // delimitation.
        int item_end = item_length == mUndefinedLength ? end : _position + (int)item_length;
        _position = item.ReadElements(_data, _position, item_end, _explicit);
      }

      // A defined length decides where reading resumes, whatever the items consumed: a 100-byte
      // sequence whose value starts at 200 returns 300.
      return _length == mUndefinedLength ? _position : end;
    }

    private static uint ReadTag(byte[] _data, int _position)
    {
      // The group is at _position and the element at _position + 2, each little endian: group
      // 0x3006 and element 0x0020 give 0x30060020.
      return ((uint)BitConverter.ToUInt16(_data, _position) << 16) | BitConverter.ToUInt16(_data, _position + 2);
    }

    #endregion

    #region Values

    public string GetString(uint _tag)
    {
      if (!mValues.TryGetValue(_tag, out byte[] value))
      {
        return null;
      }

      // Decodes as UTF-8 and removes trailing NUL or space padding and leading spaces; a missing
      // tag gives null.
      return Encoding.UTF8.GetString(value).TrimEnd('\0', ' ').TrimStart(' ');
    }

    public double[] GetDoubles(uint _tag)
    {
      if (!mValues.TryGetValue(_tag, out byte[] value))
      {
        return new double[0];
      }

      // Any tag in mValues has a VR, since ReadElement records it before storing the value.
      switch (mVRs[_tag])
      {
        case "FD":
          // Each 8 bytes are one double and leftover bytes are ignored: a 16-byte value gives two
          // numbers.
          return Enumerable.Range(0, value.Length / 8).Select(i => BitConverter.ToDouble(value, i * 8)).ToArray();
        case "FL":
          return Enumerable.Range(0, value.Length / 4).Select(i => (double)BitConverter.ToSingle(value, i * 4)).ToArray();
        default:
          // Text values are backslash-separated: "1.5\2.5" gives {1.5, 2.5}; empty parts are
          // skipped and non-numeric text makes double.Parse throw.
          return GetString(_tag).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
      }
    }

    public double? GetDouble(uint _tag)
    {
      double[] values = GetDoubles(_tag);
      return values.Length > 0 ? values[0] : (double?)null;
    }

    public int? GetInt(uint _tag)
    {
      // A missing or empty value gives null.
      if (!mValues.TryGetValue(_tag, out byte[] value) || value.Length == 0)
      {
        return null;
      }

      switch (mVRs[_tag])
      {
        case "US":
          return BitConverter.ToUInt16(value, 0);
        case "SS":
          return BitConverter.ToInt16(value, 0);
        case "UL":
        case "SL":
          return BitConverter.ToInt32(value, 0);
        default:
          // Text values are parsed and cast, which truncates toward zero: "2.7" gives 2, and a
          // value with no numbers gives null.
          return (int?)GetDouble(_tag);
      }
    }

    public byte[] GetBytes(uint _tag)
    {
      // Returns the stored array itself, so changing it changes this data set.
      return mValues.TryGetValue(_tag, out byte[] value) ? value : null;
    }

    public IReadOnlyList<DicomDataSet> GetSequence(uint _tag)
    {
      // A missing sequence gives a new empty list on each call.
      return mSequences.TryGetValue(_tag, out List<DicomDataSet> items) ? items : new List<DicomDataSet>();
    }

    /// <summary>
    /// A UID referenced in the first item of a sequence.
    /// </summary>
    public string GetReferencedUID(uint _sequence_tag, uint _uid_tag = ReferencedSOPInstanceUID)
    {
      // Null when the sequence is missing or empty or its first item lacks the tag.
      return GetSequence(_sequence_tag).FirstOrDefault()?.GetString(_uid_tag);
    }

    #endregion
  }
}
