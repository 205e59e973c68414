// Stand-in for the PdfLL library, which no registry serves: only the members that PdfInfo.ContainText
// calls. It reads each page's content stream with iTextSharp and collects the strings that the
// text-showing operators (Tj, TJ, ' and ") show, decoded as PDF text strings.
using System;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;

namespace PdfLL
{
  public enum DecodeOptions
  {
    Simple
  }

  public class PdfReader : IDisposable
  {
    private iTextSharp.text.pdf.PdfReader reader;

    public PdfReader(string path)
    {
      reader = new iTextSharp.text.pdf.PdfReader(path);
    }

    /// <summary>
    /// The pages in order; a page without a /Contents entry has null Contents.
    /// </summary>
    public PdfPage[] GetPages()
    {
      PdfPage[] pages = new PdfPage[reader.NumberOfPages];
      for (int i = 0; i < pages.Length; i++)
      {
        pages[i] = new PdfPage();
        if (reader.GetPageN(i + 1).Contains(PdfName.Contents))
          pages[i].Contents = new PdfContents(reader.GetPageContent(i + 1));
      }
      return pages;
    }

    public void Dispose()
    {
      reader.Close();
    }
  }

  public class PdfPage
  {
    public PdfContents Contents;
  }

  public class PdfContents
  {
    private byte[] content;

    internal PdfContents(byte[] content)
    {
      this.content = content;
    }

    public ExtractedContent ExtractText(DecodeOptions options)
    {
      ExtractedContent ec = new ExtractedContent();
      PdfContentParser parser = new PdfContentParser(new PrTokeniser(content));
      List<PdfObject> operands = new List<PdfObject>();
      while (parser.Parse(operands).Count > 0)
      {
        string op = operands[operands.Count - 1].ToString();
        // Tj and ' show their one operand, " its third, TJ the strings of its array.
        if ((op == "Tj" || op == "'" || op == "\"") && operands.Count > 1)
          Append(ec.RawText, operands[operands.Count - 2]);
        else if (op == "TJ" && operands[0] is PdfArray)
        {
          foreach (PdfObject o in ((PdfArray)operands[0]).ArrayList)
            Append(ec.RawText, o);
        }
      }
      return ec;
    }

    private static void Append(StringBuilder text, PdfObject o)
    {
      if (o is PdfString)
        text.Append(((PdfString)o).ToUnicodeString());
    }
  }

  public class ExtractedContent
  {
    public StringBuilder RawText = new StringBuilder();
  }
}
