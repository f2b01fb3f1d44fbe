/*
 * Builds DICOM Part 10 files byte by byte for the tests. Elements are given as tag, VR and value,
 * and Sq nests lists of elements as items. Write adds the preamble, the DICM marker and a meta
 * header holding only the transfer syntax, then encodes the data set sorted by tag. Common,
 * WriteSlice, WritePlan and WriteTwoPatients assemble the patients the other tests scan: CT slices
 * in one file each, named after their instance UIDs, plus a plan, a dose and a structure set that
 * refer to one another by UID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DM;

namespace Core.Tests
{
  /// <summary>
  /// Writes small DICOM Part 10 files: explicit VR little endian unless told otherwise, sequences
  /// of undefined length holding items of defined length.
  /// </summary>
  internal static class TestDicom
  {
    /// <summary>
    /// SOP class UIDs that Common writes as the class of each object.
    /// </summary>
    public const string CT = "1.2.840.10008.5.1.4.1.1.2";
    public const string Plan = "1.2.840.10008.5.1.4.1.1.481.5";
    public const string Dose = "1.2.840.10008.5.1.4.1.1.481.2";
    public const string StructureSet = "1.2.840.10008.5.1.4.1.1.481.3";

    /// <summary>
    /// One data element; Value is a byte array or ushort written as is, an array of items for a
    /// sequence, or anything else written as text.
    /// </summary>
    public class Element
    {
      public uint Tag;
      public string VR;
      public object Value;
    }

    public static Element E(uint _tag, string _vr, object _value)
    {
      return new Element { Tag = _tag, VR = _vr, Value = _value };
    }

    /// <summary>
    /// Each params array is one item of the sequence, written in the order given.
    /// </summary>
    public static Element Sq(uint _tag, params Element[][] _items)
    {
      return new Element { Tag = _tag, VR = "SQ", Value = _items };
    }

    public static void Write(string _path, IEnumerable<Element> _elements, string _syntax = DicomDataSet.ExplicitVRLittleEndian)
    {
      var file = new MemoryStream();
      // The 128-byte preamble is all zeros, followed by the four-byte DICM marker.
      file.Write(new byte[128], 0, 128);
      file.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
      // The meta header goes through the same Encode as the data, so it is explicit VR little
      // endian whatever _syntax says, and holds only the transfer syntax element.
      byte[] meta = Encode(new[] { E(0x00020010, "UI", _syntax) });
      file.Write(meta, 0, meta.Length);
      // Top-level elements are written in ascending tag order, as DICOM requires; elements inside
      // items keep the order given.
      byte[] data = Encode(_elements.OrderBy(e => e.Tag));
      file.Write(data, 0, data.Length);
      // The target folder is created first, since WriteTwoPatients writes into an "other"
      // subfolder.
      Directory.CreateDirectory(Path.GetDirectoryName(_path));
      File.WriteAllBytes(_path, file.ToArray());
    }

    private static byte[] Encode(IEnumerable<Element> _elements)
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream);
      foreach (Element element in _elements)
      {
        // Group then element, each a little-endian ushort because BinaryWriter always writes
        // little endian, then the two VR characters.
        writer.Write((ushort)(element.Tag >> 16));
        writer.Write((ushort)element.Tag);
        writer.Write(Encoding.ASCII.GetBytes(element.VR));
        // A sequence gets two zero bytes and an undefined length; each item is a marker, its byte
        // length and its encoded elements, and a closing marker with length zero ends the
        // sequence.
        if (element.Value is Element[][] items)
        {
          writer.Write((ushort)0);
          writer.Write(0xFFFFFFFF);
          foreach (Element[] item in items)
          {
            // Items are encoded recursively, so a sequence may hold further sequences, as in the
            // structure set.
            byte[] content = Encode(item);
            writer.Write(0xE000FFFE);
            writer.Write(content.Length);
            writer.Write(content);
          }
          writer.Write(0xE0DDFFFE);
          writer.Write(0);
          continue;
        }

        byte[] value = Value(element);
        // These VRs take two zero bytes and a 32-bit length; every other VR gets a 16-bit length,
        // so their values must stay below 65536 bytes.
        if (new[] { "OB", "OW", "UN" }.Contains(element.VR))
        {
          writer.Write((ushort)0);
          writer.Write(value.Length);
        }
        else
        {
          writer.Write((ushort)value.Length);
        }
        writer.Write(value);
      }

      return stream.ToArray();
    }

    private static byte[] Value(Element _element)
    {
      // A byte array is written as is and a ushort as two little-endian bytes; anything else
      // becomes invariant-culture text.
      switch (_element.Value)
      {
        case byte[] bytes:
          return bytes;
        case ushort number:
          return BitConverter.GetBytes(number);
        default:
          string text = Convert.ToString(_element.Value, System.Globalization.CultureInfo.InvariantCulture);
          if (text.Length % 2 == 1)
          {
            text += _element.VR == "UI" ? "\0" : " ";
          }
          return Encoding.ASCII.GetBytes(text);
      }
    }

    /// <summary>
    /// The attributes every object of a patient carries.
    /// </summary>
    public static List<Element> Common(string _sop_class, string _uid, string _patient_id, string _name, string _modality, string _date = "20240105")
    {
      // Every object shares the study time and the frame of reference UID; the study date is the
      // same default unless a caller passes another.
      return new List<Element>
      {
        E(DicomDataSet.SOPClassUID, "UI", _sop_class),
        E(DicomDataSet.SOPInstanceUID, "UI", _uid),
        E(DicomDataSet.StudyDate, "DA", _date),
        E(DicomDataSet.StudyTime, "TM", "101500"),
        E(DicomDataSet.Modality, "CS", _modality),
        E(DicomDataSet.PatientName, "PN", _name),
        E(DicomDataSet.PatientID, "LO", _patient_id),
        E(DicomDataSet.FrameOfReferenceUID, "UI", "1.2.3.9"),
      };
    }

    public static void WriteSlice(string _folder, string _patient_id, string _name, string _series_uid, int _index, string _date = "20240105")
    {
      // The instance UID is the series UID plus the index, for example 1.2.3.1.2 for the third
      // slice, and the file is named after it.
      var elements = Common(CT, _series_uid + "." + _index, _patient_id, _name, "CT", _date);
      elements.Add(E(DicomDataSet.SeriesInstanceUID, "UI", _series_uid));
      elements.Add(E(DicomDataSet.SeriesNumber, "IS", "2"));
      // z is index times 2.5, so slices 0, 1 and 2 lie at 0, 2.5 and 5; x and y start at -9.5, so
      // 20 pixel centres 1 mm apart run from -9.5 to 9.5.
      elements.Add(E(DicomDataSet.ImagePositionPatient, "DS", "-9.5\\-9.5\\" + (_index * 2.5).ToString(System.Globalization.CultureInfo.InvariantCulture)));
      elements.Add(E(DicomDataSet.PixelSpacing, "DS", "1\\1"));
      elements.Add(E(DicomDataSet.Rows, "US", (ushort)20));
      elements.Add(E(DicomDataSet.Columns, "US", (ushort)20));
      elements.Add(E(DicomDataSet.WindowCenter, "DS", "50"));
      elements.Add(E(DicomDataSet.WindowWidth, "DS", "350"));
      Write(Path.Combine(_folder, _series_uid + "." + _index + ".dcm"), elements);
    }

    public static void WritePlan(string _folder, string _patient_id, string _uid)
    {
      // The patient name is DOE^JOHN whatever ID is passed.
      var elements = Common(Plan, _uid, _patient_id, "DOE^JOHN", "RTPLAN");
      elements.Add(E(DicomDataSet.RTPlanLabel, "SH", "Prostate"));
      elements.Add(E(DicomDataSet.RTPlanName, "LO", "Prostate 78Gy"));
      elements.Add(Sq(DicomDataSet.BeamSequence, new[] { E(DicomDataSet.BeamName, "LO", "AP") }));
      elements.Add(Sq(DicomDataSet.ReferencedStructureSetSequence, new[] { E(DicomDataSet.ReferencedSOPInstanceUID, "UI", "1.2.3.5") }));
      Write(Path.Combine(_folder, _uid + ".dcm"), elements);
    }

    /// <summary>
    /// Patient PID001 (DOE JOHN): a CT series of three slices, 2.5 mm apart, a plan, a dose of
    /// 2 x 2 x 3 voxels whose value is 100 x the frame plus 10 x the row plus the column, scaled by
    /// 0.01 Gy, and a structure set with the ROI "PTV". Patient XY-77 (SMITH ANNA): one slice.
    /// </summary>
    public static void WriteTwoPatients(string _folder)
    {
      for (int i = 0; i < 3; i++)
      {
        WriteSlice(_folder, "PID001", "DOE^JOHN", "1.2.3.1", i);
      }
      WritePlan(_folder, "PID001", "1.2.3.4");

      var dose = Common(Dose, "1.2.3.6", "PID001", "DOE^JOHN", "RTDOSE");
      // The dose refers to the plan by its UID 1.2.3.4.
      dose.Add(Sq(DicomDataSet.ReferencedRTPlanSequence, new[] { E(DicomDataSet.ReferencedSOPInstanceUID, "UI", "1.2.3.4") }));
      dose.Add(E(DicomDataSet.DoseUnits, "CS", "GY"));
      dose.Add(E(DicomDataSet.DoseGridScaling, "DS", "0.01"));
      // Three frames 2.5 mm apart, at the same z values as the slices.
      dose.Add(E(DicomDataSet.GridFrameOffsetVector, "DS", "0\\2.5\\5"));
      dose.Add(E(DicomDataSet.NumberOfFrames, "IS", "3"));
      dose.Add(E(DicomDataSet.ImagePositionPatient, "DS", "0\\0\\0"));
      dose.Add(E(DicomDataSet.PixelSpacing, "DS", "4\\4"));
      dose.Add(E(DicomDataSet.Rows, "US", (ushort)2));
      dose.Add(E(DicomDataSet.Columns, "US", (ushort)2));
      dose.Add(E(DicomDataSet.BitsAllocated, "US", (ushort)16));
      // Pixels run frame by frame, then row by row, then by column, two bytes each: 12 values in
      // 24 bytes; frame 2, row 1, column 1 stores 211, which the 0.01 scaling makes 2.11 Gy.
      var pixels = new List<byte>();
      for (int frame = 0; frame < 3; frame++)
        for (int row = 0; row < 2; row++)
          for (int column = 0; column < 2; column++)
            pixels.AddRange(BitConverter.GetBytes((ushort)(100 * frame + 10 * row + column)));
      dose.Add(E(DicomDataSet.PixelData, "OW", pixels.ToArray()));
      Write(Path.Combine(_folder, "dose.dcm"), dose);

      var structures = Common(StructureSet, "1.2.3.5", "PID001", "DOE^JOHN", "RTSTRUCT");
      // The structure set points at the frame of reference and, through the study and series
      // items, at CT series 1.2.3.1.
      structures.Add(Sq(DicomDataSet.ReferencedFrameOfReferenceSequence, new[]
      {
        E(DicomDataSet.FrameOfReferenceUID, "UI", "1.2.3.9"),
        Sq(DicomDataSet.RTReferencedStudySequence, new[]
        {
          Sq(DicomDataSet.RTReferencedSeriesSequence, new[] { E(DicomDataSet.SeriesInstanceUID, "UI", "1.2.3.1") }),
        }),
      }));
      structures.Add(Sq(DicomDataSet.StructureSetROISequence, new[] { E(DicomDataSet.ROINumber, "IS", "1"), E(DicomDataSet.ROIName, "LO", "PTV") }));
      // ROI number 1 links the contour to PTV; its three points (0, 0), (4, 0) and (4, 4) all lie
      // at z 2.5.
      structures.Add(Sq(DicomDataSet.ROIContourSequence, new[]
      {
        E(DicomDataSet.ReferencedROINumber, "IS", "1"),
        Sq(DicomDataSet.ContourSequence, new[] { E(DicomDataSet.ContourData, "DS", "0\\0\\2.5\\4\\0\\2.5\\4\\4\\2.5") }),
      }));
      Write(Path.Combine(_folder, "rtstruct.dcm"), structures);

      // The second patient goes into a subfolder with an earlier study date, which decides the
      // time order in the sort tests.
      WriteSlice(Path.Combine(_folder, "other"), "XY-77", "SMITH^ANNA", "1.2.4.1", 0, "20230101");
    }
  }
}
