using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PagesCount.Tests
{
  /// <summary>
  /// Writes the PDF and TIFF files that the tests read.
  /// </summary>
  static class Samples
  {
    internal static string Folder()
    {
      string path = Path.Combine(Path.GetTempPath(), "pagescount-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(path);
      return path;
    }

    /// <summary>
    /// A PDF of that many pages, each with a line of text, or with a drawn rectangle when text is null.
    /// </summary>
    internal static string Pdf(string path, int pages, string text, string title = null, string author = null)
    {
      Document doc = new Document();
      using (FileStream fs = new FileStream(path, FileMode.Create))
      {
        PdfWriter writer = PdfWriter.GetInstance(doc, fs);
        if (title != null)
          doc.AddTitle(title);
        if (author != null)
          doc.AddAuthor(author);
        doc.Open();
        for (int i = 0; i < pages; i++)
        {
          doc.NewPage();
          if (text != null)
            doc.Add(new Paragraph(text));
          else
          {
            writer.DirectContent.Rectangle(100, 100, 200, 50);
            writer.DirectContent.Stroke();
          }
        }
        doc.Close();
      }
      return path;
    }

    /// <summary>
    /// A TIFF whose pages each have that many one-byte strips and, beside StripOffsets (LONG) and
    /// StripByteCounts (SHORT), one entry of each other value type, negative where signed.
    /// </summary>
    internal static byte[] Tiff(bool bigEndian, int pages, int strips)
    {
      List<byte> b = new List<byte>();
      Action<long, int> put = (v, size) =>
      {
        for (int i = 0; i < size; i++)
          b.Add((byte)(v >> 8 * (bigEndian ? size - 1 - i : i)));
      };
      // type and value of the other entries: BYTE, ASCII, SBYTE, UNDEFINED, SSHORT, SLONG, FLOAT, DOUBLE
      long[,] others = { { 1, 7 }, { 2, 0 }, { 6, -1 }, { 7, 200 }, { 8, -2 }, { 9, -3 }, { 11, 1 }, { 12, 0 } };
      int entries = 2 + others.GetLength(0);
      int dataSize = strips > 1 ? 7 * strips : 1;
      int ifdStart = 8 + pages * dataSize;
      int ifdSize = 2 + 12 * entries + 4;

      b.Add(bigEndian ? (byte)'M' : (byte)'I');
      b.Add(b[0]);
      put(42, 2);
      put(ifdStart, 4);
      for (int p = 0; p < pages; p++)
      {
        int data = b.Count;
        for (int s = 0; s < strips; s++)
          b.Add(0xFF);
        if (strips > 1)
        {
          for (int s = 0; s < strips; s++)
            put(data + s, 4);
          for (int s = 0; s < strips; s++)
            put(1, 2);
        }
      }
      for (int p = 0; p < pages; p++)
      {
        int data = 8 + p * dataSize;
        put(entries, 2);
        put(273, 2);
        put(4, 2);
        put(strips, 4);
        put(data + (strips > 1 ? strips : 0), 4);
        put(279, 2);
        put(3, 2);
        put(strips, 4);
        if (strips > 1)
          put(data + 5 * strips, 4);
        else
        {
          put(1, 2);
          put(0, 2);
        }
        for (int i = 0; i < others.GetLength(0); i++)
        {
          put(300 + i, 2);
          put(others[i, 0], 2);
          put(1, 4);
          put(others[i, 1], 4);
        }
        put(p + 1 < pages ? ifdStart + (p + 1) * ifdSize : 0, 4);
      }
      return b.ToArray();
    }
  }
}
