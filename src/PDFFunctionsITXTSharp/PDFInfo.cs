/*
 * Opens a file as PDF or TIFF according to its extension and reports its page count, plus PDF
 * document-info strings and a check for extractable text. PDFs go through the iTextSharp
 * PdfReader. TIFFs go through TiffFile, which loads the whole file into a memory stream and checks
 * the header. It then follows the chain of image file directories, keeping each directory's
 * entries and strip bytes as one page. Opening one kind closes the other, and the properties fall
 * back to 0, an empty string or false when nothing matching is open. TiffFile decodes numbers in
 * the byte order taken from the header, so CheckTiff must run before any directory is read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PDFFunctionsITXTSharp
{
  class PdfInfo: IDisposable
  {
    private iTextSharp.text.Document pdfDoc;
    private PdfReader pdfReader;
    private TiffFile tiffFile;

    /// <summary>
    /// Compares the extension in lower case without its dot, so "Report.PDF" gives "pdf" and
    /// matches; a name without an extension gives an empty string and matches neither test.
    /// </summary>
    private bool IsPdf(string filePath)
    {
      string ext = Path.GetExtension(filePath).ToLower().Trim(new char[] { '.' });
      if (ext == "pdf")
        return true;
      return false;
    }

    private bool IsTif(string filePath)
    {
      string ext = Path.GetExtension(filePath).ToLower().Trim(new char[] { '.' });
      if (ext == "tif" || ext == "tiff")
        return true;
      return false;
    }

    internal string openedPath = "";

    /// <summary>
    /// An exception from PdfReader, such as for a missing or damaged file, leaves the constructor,
    /// so Open throws. A file with any other extension opens nothing and reports zero pages.
    /// openedPath is set only once opening has returned.
    /// </summary>
    private PdfInfo(string filePath)
    {
      openedPath = "";
      if (IsPdf(filePath))
      {
        OpenPdf(OpenReader(filePath));
      }
      else if (IsTif(filePath))
      {
        OpenTif(filePath);
      }
      openedPath = filePath;
    }

    public static PdfInfo Open(string filePath)
    {
      return new PdfInfo(filePath);
    }

    //////////////////////////////////////////////////
    private static PdfReader OpenReader(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        throw new System.ArgumentNullException("filePath");
      }
      return new PdfReader(filePath);
    }

    //////////////////////////////////////////////////
    private void OpenPdf(PdfReader r)
    {
      // Releases any TIFF still held, so one source is held at a time.
      if (tiffFile != null)
      {
        tiffFile.Close();
        tiffFile = null;
      }
      try
      {
        pdfReader = r;
      }
      catch
      {
        pdfReader = null;
      }
    }

    //////////////////////////////////////////////////
    private void OpenTif(string tifPath)
    {
      // Mirrors OpenPdf: any PDF reader or document is closed before the TIFF is parsed.
      if (pdfReader != null)
      {
        pdfReader.Close();
        pdfReader = null;
      }
      if (pdfDoc != null)
      {
        pdfDoc.Close();
        pdfDoc = null;
      }
      tiffFile = new TiffFile();
      // A file that fails the read or header checks is disposed and dropped, so PageCount reports
      // 0 for it instead of throwing.
      if (!tiffFile.Open(tifPath))
      {
        tiffFile.Dispose();
        tiffFile = null;
      }
    }

    /// <summary>
    /// Errors while closing are swallowed, so disposal at the end of a using block does not throw
    /// from here.
    /// </summary>
    public void Dispose()
    {
      try
      {
        if (pdfReader != null)
          pdfReader.Close();
        pdfReader = null;
        if (tiffFile != null)
        {
          tiffFile.Close();
          tiffFile = null;
        }
      }
      catch
      {
      }
    }

    //////////////////////////////////////////////////
    public int PageCount
    {
      get
      {
        // The PDF reader answers first; with neither source open the count is 0.
        if (pdfReader != null)
        {
          return pdfReader.NumberOfPages;
        }
        else if (tiffFile != null)
        {
          return tiffFile.PagesCount;
        }
        return 0;
      }
    }

    /// <summary>
    /// Returns an empty string when the key is absent or when reading or casting the value throws.
    /// </summary>
    internal string GetInfo(PdfReader r, string key)
    {
      try
      {
        if (r.Info.ContainsKey(key))
          return (string)r.Info[key];
        return "";
      }
      catch
      {
        return "";
      }
    }

    public string Title
    {
      get
      {
        if (pdfReader != null)
        {
          return GetInfo(pdfReader, "Title");
        }
        return "";
      }
    }

    public string Subject
    {
      get
      {
        if (pdfReader != null)
        {
          return GetInfo(pdfReader, "Subject");
        }
        return "";
      }
    }

    public string Author
    {
      get
      {
        if (pdfReader != null)
        {
          return GetInfo(pdfReader, "Author");
        }
        return "";
      }
    }

    public string Producer
    {
      get
      {
        if (pdfReader != null)
        {
          return GetInfo(pdfReader, "Producer");
        }
        return "";
      }
    }

    public string Creator
    {
      get
      {
        if (pdfReader != null)
        {
          return GetInfo(pdfReader, "Creator");
        }
        return "";
      }
    }

    /// <summary>
    /// Re-reads the file from openedPath with a separate PdfLL reader. Returns true as soon as one
    /// page's extracted text, with tabs and spaces collapsed and trimmed, is non-empty. Pages
    /// without contents are skipped, and false comes back when no PDF reader or path is held.
    /// </summary>
    public bool ContainText()
    {
      if (pdfReader == null && pdfDoc == null)
        return false;

      if (openedPath.Length == 0)
        return false;

      using (PdfLL.PdfReader pdfLLReader = new PdfLL.PdfReader(openedPath))
      {
        PdfLL.PdfPage[] pages = pdfLLReader.GetPages();
        if (pages != null)
        {
          foreach (PdfLL.PdfPage page in pages)
          {
            string pageText = "";
            if (page.Contents != null)
            {
              pageText = SimplifyText(page.Contents.ExtractText(PdfLL.DecodeOptions.Simple));
              pageText = pageText.Trim();
              if (pageText.Length > 0)
                return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Splits the raw text on tabs and spaces, dropping empty pieces, and rejoins them with single
    /// spaces, so "a\t\tb  c " becomes "a b c". Other whitespace, such as line breaks, stays inside
    /// the pieces.
    /// </summary>
    internal string SimplifyText(PdfLL.ExtractedContent ec)
    {
      StringBuilder result = new StringBuilder();
      string text = ec.RawText.ToString();
      List<string> list = new List<string>(text.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries));
      list.ForEach(x => result.Append(x + " "));
      return result.ToString().Trim();
    }
  }

  public class TiffFile : IDisposable
  {
    /// <summary>
    /// The first two header bytes, set by CheckTiff. Order 73 makes every multi-byte reader take
    /// the least significant byte first, and order 77 the most significant byte first.
    /// </summary>
    byte[] byteOrder = new byte[2];
    /// <summary>
    /// Stream over fileBytes used by all the readers. Open closes it but leaves the reference set,
    /// which PagesCount needs in order to report the pages; a second Open on the same instance
    /// returns false.
    /// </summary>
    public MemoryStream tiffFile;
    private byte[] fileBytes;
    public int PagesCount
    {
      get
      {
        if (tiffFile != null)
          return pages.Count;
        return 0;
      }
    }
    List<TiffPage> pages = new List<TiffPage>();
    
    /// <summary>
    /// Returns false for a missing, empty or non-TIFF file; errors from File.ReadAllBytes itself
    /// still throw.
    /// </summary>
    public bool Open(string path)
    {
      if (tiffFile != null)
        return false;

      if (!File.Exists(path))
        return false;

      fileBytes = File.ReadAllBytes(path);
      if (fileBytes == null)
        return false;

      if (fileBytes.Length == 0)
        return false;

      tiffFile = new MemoryStream(fileBytes);
      if (!CheckTiff())
      {
        tiffFile.Close();
        tiffFile.Dispose();
        return false;
      }
      // ReadPages repeats the header check, which sets byteOrder again.
      ReadPages();
      tiffFile.Close();
      tiffFile.Dispose();
      return true;
    }

    /// <summary>
    /// Reads one image file directory at pos: a 2-byte entry count, then 12-byte entries of tag
    /// (2), type (2), count (4) and value or offset (4), then the 4-byte offset of the next
    /// directory. A directory at 8 with 10 entries has its entries at 10..129 and its next offset
    /// at 130. An entry that fails to read is skipped, but pos still advances 12 bytes.
    /// </summary>
    private uint ReadPage(uint pos)
    {
      ushort count = 0;
      // If the count cannot be read, no page is added and 0 ends the walk in ReadPages.
      if (!TiffUInt16((int)pos, ref count))
        return 0;

      TiffPage page = new TiffPage();
      page.neededTags.FillNeeded();
      pos += 2;

      for (int i = 0; i < count; i++)
      {
        TiffEntry e = new TiffEntry();
        if (TiffUInt16((int)pos, ref e.tag))
        {
          if (TiffUInt16((int)pos + 2, ref e.type))
          {
            if (TiffUInt32((int)pos + 4, ref e.count))
            {
              bool valIsOffset = false;
              if (TiffObject((int)pos + 8, e.count, e.type, ref e.valOffset.val, ref valIsOffset))
              {
                uint offset = 0;
                e.valOffset.ValUInt32(ref offset);
                // A value held in the field itself needs no further read. Otherwise the entry is
                // kept only if its out-of-line bytes can be read into multiValues from the offset.
                if (!valIsOffset || TiffBytes((int)offset, ref e.multiValues, e.count, e.type))
                {
                  page.entries.Add(e);
                }
              }
            }
          }
        }
        pos += 12;
      }
      pages.Add(page);
      // The result is ignored, so a page whose strips cannot be read still counts.
      ReadStrips(page);

      uint nextIFD = 0;
      if (!TiffUInt32((int)pos, ref nextIFD))
        return 0;
      return nextIFD;
    }

    /// <summary>
    /// Fills page.strips with the raw bytes of each strip, using tags 273 and 279. Returns false
    /// when either tag is missing, when the offsets or counts cannot be decoded, or when no strip
    /// was read.
    /// </summary>
    private bool ReadStrips(TiffPage page)
    {
      // StripOffsets - 273
      TiffEntry eStripOffsets = page.Entry(273);
      if (eStripOffsets == null)
        return false;
      // With several strips the offsets are stored out of line, so they are usable only if
      // ReadPage loaded them into multiValues.
      if (eStripOffsets.count > 1 && eStripOffsets.multiValues.Length <= 1)
        return false;
      
      // StripByteCounts - 279
      TiffEntry eStripByteCounts = page.Entry(279);
      if (eStripByteCounts == null)
        return false;

      if (eStripOffsets.count > 1)
      {
        // StripOffsets
        ushort[] wStripOffsets = null;
        uint[] stripOffsets = null;
        // SHORT (type 3) offsets are widened to uint so both types share the loop below; any other
        // type leaves stripOffsets null and fails.
        if (eStripOffsets.type == 3)
        {
          eStripOffsets.GetUInt16Values(ref wStripOffsets, byteOrder);
          if (wStripOffsets != null)
          {
            stripOffsets = new uint[wStripOffsets.Length];
            for (int i = 0; i < wStripOffsets.Length; i++)
            {
              stripOffsets[i] = wStripOffsets[i];
            }
          }
        }
        else if (eStripOffsets.type == 4)
        {
          eStripOffsets.GetUInt32Values(ref stripOffsets, byteOrder);
        }
        if (stripOffsets == null)
          return false;
        if (stripOffsets.Length == 0)
          return false;

        // StripByteCounts
        ushort[] wStripByteCounts = null;
        uint[] stripByteCounts = null;
        if (eStripByteCounts.type == 3)
        {
          eStripByteCounts.GetUInt16Values(ref wStripByteCounts, byteOrder);
          if (wStripByteCounts != null)
          {
            stripByteCounts = new uint[wStripByteCounts.Length];
            for (int i = 0; i < wStripByteCounts.Length; i++)
            {
              stripByteCounts[i] = wStripByteCounts[i];
            }
          }
        }
        else if (eStripByteCounts.type == 4)
        {
          eStripByteCounts.GetUInt32Values(ref stripByteCounts, byteOrder);
        }
        if (stripByteCounts == null)
          return false;
        // Each offset needs a matching count; extra counts are ignored, while fewer counts than
        // offsets fail.
        if (stripByteCounts.Length < stripOffsets.Length)
          return false;

        page.strips.Clear();
        for (int i = 0; i < stripOffsets.Length; i++)
        {
          uint offset = stripOffsets[i];
          uint byteCount = stripByteCounts[i];
          byte[] bytes = null;
          // A strip that runs past the end of the file is skipped instead of failing the page.
          if (TiffBytes((int)offset, ref bytes, byteCount, 1))
            page.strips.Add(bytes);
        }
      }
      else
      {
        // With one strip, the offset and byte count sit in the entries' own value fields.
        uint offset = 0;
        eStripOffsets.valOffset.ValUInt32(ref offset);
        uint byteCount = 0;
        eStripByteCounts.valOffset.ValUInt32(ref byteCount);
        byte[] bytes = null;
        if (TiffBytes((int)offset, ref bytes, byteCount, 1))
          page.strips.Add(bytes);
      }

      // Bytes
      if (page.strips.Count == 0)
        return false;
      return true;
    }

    /// <summary>
    /// Reruns the header check, reads the first directory offset at byte 4, and follows next
    /// offsets until one is 0 or cannot be read.
    /// </summary>
    private void ReadPages()
    {
      pages.Clear();
      if (!CheckTiff())
        return;

      uint offset = 0;
      if (!TiffUInt32(4, ref offset))
        return;

      HashSet<uint> visited = new HashSet<uint>();
      do
      {
        // Stops on an offset already seen, so a chain that loops A to B to A reads A and B once.
        if (!visited.Add(offset))
          break;
        offset = ReadPage(offset);
      } while (offset != 0);
    }

    public void Dispose()
    {
      if (tiffFile != null)
      {
        tiffFile.Close();
        tiffFile.Dispose();
        tiffFile = null;
      }
      fileBytes = null;
    }
    /// <summary>
    /// Does nothing when the stream reference is null; otherwise it runs Dispose, which also drops
    /// fileBytes.
    /// </summary>
    public void Close()
    {
      if (tiffFile == null)
        return;

      Dispose();
    }

    // Read Bytes
    private bool TiffBytes(int pos, ref byte[] bytes, uint count, ushort type)
    {
      if (count > uint.MaxValue / 8)
        return false;

      uint countBytes = 0;
      if (type == 1)      // BYTE 8-bit unsigned integer.
      {
        countBytes = count;
      }
      else if (type == 2) // ASCII 8-bit byte that contains a 7 - bit ASCII code; the last byte must be NUL(bina ry zero).
      {
        countBytes = count;
      }
      else if (type == 3) // SHORT 16 - bit(2 - byte) unsigned integer
      {
        countBytes = 2 * count;
      }
      else if (type == 4) // LONG 32 - bit(4 - byte) unsigned integer.
      {
        countBytes = 4 * count;
      }
      else if (type == 5) // RATIONAL Two LONGs; the first L ONG is the numerator and the second LONG expresses the denominator.
      {
        countBytes = 8 * count;
      }
      else if (type == 6) // SBYTE An 8 - bit signed(two's complement) integer.
      {
        countBytes = count;
      }
      else if (type == 7) // UNDEFINED An 8 - bit byte that may contain anything, depending on the definition of the field.
      {
        countBytes = count;
      }
      else if (type == 8) // SSHORT A(16 - bit) signed(two's complement) integer.
      {
        countBytes = 2 * count;
      }
      else if (type == 9) // SLONG A (32 - bit) signed (two's complement) integer.
      {
        countBytes = 4 * count;
      }
      else if (type == 10) // SRATIONAL BYTE Two SLONG’s: the first S LONG is the numerator and the second SLONG is the denominator.
      {
        countBytes = 8 * count;
      }
      else if (type == 11) // SINGLE Single precision (4 - byte) IEEE format, 
      {
        countBytes = 4 * count;
      }
      else if (type == 12) // DOUBLE Double precision (8 - byte) IEEE format.
      {
        countBytes = 8 * count;
      }

      if (!tiffFile.CanRead)
        return false;

      // Bounds the read by the stream length: with length 100 and pos 90, 12 bytes fail because 12
      // > 10. Negative positions fail here as well.
      if (pos < 0 || countBytes > tiffFile.Length - pos)
        return false;

      if (bytes == null)
        bytes = new byte[countBytes];

      if (tiffFile.Position != pos)
      {
        if (pos >= tiffFile.Length)
          return false;
        tiffFile.Seek(pos, System.IO.SeekOrigin.Begin);
      }
      if (tiffFile.Read(bytes, 0, (int)countBytes) < countBytes)
        return false;
      return true;
    }

    // Read Object
    private bool TiffObject(int pos, uint count, ushort type, ref Object val, ref bool isOffset)
    {
      byte[] bytes = new byte[4];
      UInt32 u = 0;

      if (!tiffFile.CanRead)
        return false;

      if (tiffFile.Position != pos)
      {
        if (pos >= tiffFile.Length)
          return false;
        tiffFile.Seek(pos, System.IO.SeekOrigin.Begin);
      }
      if (tiffFile.Read(bytes, 0, 4) < 4)
        return false;

      if (byteOrder[0] == 73)
      {
        u = bytes[3];
        u = u << 8 | bytes[2];
        u = u << 8 | bytes[1];
        u = u << 8 | bytes[0];
      }
      else if (byteOrder[0] == 77)
      {
        u = bytes[0];
        u = u << 8 | bytes[1];
        u = u << 8 | bytes[2];
        u = u << 8 | bytes[3];
      }

      // Values with a count of 1 are taken from the field itself, left-justified, so big-endian
      // keeps them in the high bytes. Larger counts, and ASCII, RATIONAL and SRATIONAL always,
      // leave an offset to the data; where the values fit the field (up to 4 bytes, or 2 shorts),
      // the field's own position is that offset.
      if (type == 1)       // BYTE 8-bit unsigned integer.
      {
        if (count == 1)
        {
          // The field bytes 05 00 00 00 give u = 5 in order 73 but 0x05000000 in order 77, and the
          // shift turns both into 5.
          val = (byte)(byteOrder[0] == 77 ? u >> 24 : u);
          isOffset = false;
        }
        else
        {
          val = count <= 4 ? (uint)pos : u;
          isOffset = true;
        }
      }
      else if (type == 2)  // ASCII 8-bit byte that contains a 7 - bit ASCII code; the last byte must be NUL(bina ry zero).
      {
        val = count <= 4 ? (uint)pos : u;
        isOffset = true;
      }
      else if (type == 3)  // SHORT 16 - bit(2 - byte) unsigned integer
      {
        if (count == 1)
        {
          val = (ushort)(byteOrder[0] == 77 ? u >> 16 : u);
          isOffset = false;
        }
        else
        {
          val = count == 2 ? (uint)pos : u;
          isOffset = true;
        }
      }
      else if (type == 4)  // LONG 32 - bit(4 - byte) unsigned integer.
      {
        if (count == 1)
        {
          val = u;
          isOffset = false;
        }
        else
        {
          val = u;
          isOffset = true;
        }
      }
      else if (type == 5)  // RATIONAL Two LONGs; the first L ONG is the numerator and the second LONG expresses the denominator.
      {
        val = u;
        isOffset = true;
      }
      else if (type == 6)  // SBYTE An 8 - bit signed(two's complement) integer.
      {
        if (count == 1)
        {
          val = (char)(byteOrder[0] == 77 ? u >> 24 : u);
          isOffset = false;
        }
        else
        {
          val = count <= 4 ? (uint)pos : u;
          isOffset = true;
        }
      }
      else if (type == 7)  // UNDEFINED An 8 - bit byte that may contain anything, depending on the definition of the field.
      {
        if (count == 1)
        {
          val = (char)(byteOrder[0] == 77 ? u >> 24 : u);
          isOffset = false;
        }
        else
        {
          val = count <= 4 ? (uint)pos : u;
          isOffset = true;
        }
      }
      else if (type == 8)  // SSHORT A(16 - bit) signed(two's complement) integer.
      {
        if (count == 1)
        {
          val = (short)(byteOrder[0] == 77 ? u >> 16 : u);
          isOffset = false;
        }
        else
        {
          val = count == 2 ? (uint)pos : u;
          isOffset = true;
        }
      }
      else if (type == 9)  // SLONG A (32 - bit) signed (two's complement) integer.
      {
        if (count == 1)
        {
          val = (int)u;
          isOffset = false;
        }
        else
        {
          val = u;
          isOffset = true;
        }
      }
      else if (type == 10) // SRATIONAL BYTE Two SLONG’s: the first S LONG is the numerator and the second SLONG is the denominator.
      {
        val = u;
        isOffset = true;
      }
      else if (type == 11) // SINGLE Single precision (4 - byte) IEEE format, 
      {
        if (count == 1)
        {
          // Reinterprets the 32 bits of u as a float; GetBytes and ToSingle use the same machine
          // order, so the bits pass through unchanged.
          val = BitConverter.ToSingle(BitConverter.GetBytes(u), 0);
          isOffset = false;
        }
        else
        {
          val = u;
          isOffset = true;
        }
      }
      else if (type == 12) // DOUBLE Double precision (8 - byte) IEEE format.
      {
        if (count == 1)
        {
          val = (double)u;
          isOffset = false;
        }
        else
        {
          val = u;
          isOffset = true;
        }
      }
      return true;
    }

    // Read UInt32
    private bool TiffUInt32(int pos, ref UInt32 val)
    {
      byte[] bytes = new byte[4];

      if (!tiffFile.CanRead)
        return false;

      if (tiffFile.Position != pos)
      {
        if (pos >= tiffFile.Length)
          return false;
        tiffFile.Seek(pos, System.IO.SeekOrigin.Begin);
      }
      if (tiffFile.Read(bytes, 0, 4) < 4)
        return false;

      if (byteOrder[0] == 73)
      {
        val = bytes[3];
        val = val << 8 | bytes[2];
        val = val << 8 | bytes[1];
        val = val << 8 | bytes[0];
      }
      else if (byteOrder[0] == 77)
      {
        val = bytes[0];
        val = val << 8 | bytes[1];
        val = val << 8 | bytes[2];
        val = val << 8 | bytes[3];
      }
      return true;
    }

    // Read Int16
    private bool TiffInt16(int pos, ref Int16 val)
    {
      byte[] bytes = new byte[2];

      if (!tiffFile.CanRead)
        return false;

      if (tiffFile.Position != pos)
      {
        if (pos >= tiffFile.Length)
          return false;
        tiffFile.Seek(pos, System.IO.SeekOrigin.Begin);
      }
      if (tiffFile.Read(bytes, 0, 2) < 2)
        return false;

      if (byteOrder[0] == 73)
      {
        val = bytes[1];
        val = (short)((val << 8) | bytes[0]);
      }
      else if (byteOrder[0] == 77)
      {
        val = bytes[0];
        val = (short)(val << 8 | bytes[1]);
      }
      return true;
    }

    // Read UInt16
    private bool TiffUInt16(int pos, ref UInt16 val)
    {
      byte[] bytes = new byte[2];

      if (!tiffFile.CanRead)
        return false;

      if (tiffFile.Position != pos)
      {
        if (pos >= tiffFile.Length)
          return false;
        tiffFile.Seek(pos, System.IO.SeekOrigin.Begin);
      }
      if (tiffFile.Read(bytes, 0, 2) < 2)
        return false;

      if (byteOrder[0] == 73)
      {
        val = bytes[1];
        val = (ushort)((val << 8) | bytes[0]);
      }
      else if (byteOrder[0] == 77)
      {
        val = bytes[0];
        val = (ushort)(val << 8 | bytes[1]);
      }
      return true;
    }

    // Test TIFF file
    private bool CheckTiff()
    {
      if (fileBytes == null)
        return false;

      if (fileBytes.Length < 8)
        return false;

      byteOrder[0] = fileBytes[0];
      byteOrder[1] = fileBytes[1];
      // Both bytes must be equal and be 73 or 77, so a mixed pair such as 73 then 77 fails.
      if ((byteOrder[0] != 73 || byteOrder[1] != 73) && (byteOrder[0] != 77 || byteOrder[1] != 77))
        return false;

      UInt16 magic = 0;
      if (!TiffUInt16(2, ref magic))
        return false;
      if (magic != 42)
        return false;
      return true;
    }
  }
}
