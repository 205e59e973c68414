using System;
using System.Collections.Generic;

namespace PDFFunctionsITXTSharp
{
  /// <summary>
  /// One page of a TIFF file: the entries of its IFD and the strips of image data they point to.
  /// </summary>
  public class TiffPage
  {
    public TiffTags neededTags = new TiffTags();
    public List<TiffEntry> entries = new List<TiffEntry>();
    public List<byte[]> strips = new List<byte[]>();

    /// <summary>
    /// The first entry with the tag, or null when the IFD has none.
    /// </summary>
    public TiffEntry Entry(ushort tag)
    {
      foreach (TiffEntry e in entries)
      {
        if (e.tag == tag)
          return e;
      }
      return null;
    }
  }

  /// <summary>
  /// Tag numbers that a page needs.
  /// </summary>
  public class TiffTags : List<ushort>
  {
    public void FillNeeded()
    {
      Clear();
      Add(273); // StripOffsets
      Add(279); // StripByteCounts
    }
  }

  /// <summary>
  /// One 12-byte IFD entry; values that do not fit the value field are loaded into multiValues.
  /// </summary>
  public class TiffEntry
  {
    public ushort tag;
    public ushort type;
    public uint count;
    public TiffValue valOffset = new TiffValue();
    public byte[] multiValues;

    public void GetUInt16Values(ref ushort[] values, byte[] byteOrder)
    {
      if (multiValues == null || multiValues.Length < 2L * count)
        return;
      values = new ushort[count];
      for (int i = 0; i < count; i++)
        values[i] = (ushort)MultiValue(i, 2, byteOrder);
    }

    public void GetUInt32Values(ref uint[] values, byte[] byteOrder)
    {
      if (multiValues == null || multiValues.Length < 4L * count)
        return;
      values = new uint[count];
      for (int i = 0; i < count; i++)
        values[i] = MultiValue(i, 4, byteOrder);
    }

    private uint MultiValue(int index, int size, byte[] byteOrder)
    {
      uint val = 0;
      for (int i = 0; i < size; i++)
      {
        // 73 ("II") stores the low byte first, 77 ("MM") the high byte first.
        int b = (byteOrder[0] == 73) ? size - 1 - i : i;
        val = val << 8 | multiValues[index * size + b];
      }
      return val;
    }
  }

  /// <summary>
  /// The value or offset field of an entry, as TiffObject stored it.
  /// </summary>
  public class TiffValue
  {
    public Object val;

    /// <summary>
    /// Gives the field as a uint whatever type it holds; negative values wrap and nothing throws.
    /// </summary>
    public void ValUInt32(ref uint value)
    {
      unchecked
      {
        if (val is byte)
          value = (byte)val;
        else if (val is ushort)
          value = (ushort)val;
        else if (val is uint)
          value = (uint)val;
        else if (val is char)
          value = (char)val;
        else if (val is short)
          value = (uint)(short)val;
        else if (val is int)
          value = (uint)(int)val;
        else if (val is float)
          value = (uint)(float)val;
        else if (val is double)
          value = (uint)(double)val;
      }
    }
  }
}
