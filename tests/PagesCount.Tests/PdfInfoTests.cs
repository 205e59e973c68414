/*
 * Checks PdfInfo on sample files written into a fresh temp folder: ContainText must tell a PDF
 * that shows text from one that only draws, and the info properties must read as empty strings
 * where a PDF sets none or where the file is a TIFF.
 */
using System.IO;
using PDFFunctionsITXTSharp;
using Xunit;

namespace PagesCount.Tests
{
  public class PdfInfoTests
  {
    [Fact]
    public void ContainTextIsTrueOnlyForAPdfThatShowsText()
    {
      string dir = Samples.Folder();
      // Samples.Pdf returns the path it wrote, so the file is made and opened in one expression.
      using (PdfInfo text = PdfInfo.Open(Samples.Pdf(Path.Combine(dir, "text.pdf"), 2, "Hello pages")))
      using (PdfInfo drawing = PdfInfo.Open(Samples.Pdf(Path.Combine(dir, "drawing.pdf"), 1, null)))
      {
        Assert.True(text.ContainText());
        // With null text Samples.Pdf strokes a rectangle on each page, so the page has content but
        // shows no text.
        Assert.False(drawing.ContainText());
      }
    }

    [Fact]
    public void InfoComesFromThePdfAndIsEmptyWhereItHasNone()
    {
      string dir = Samples.Folder();
      string tiff = Path.Combine(dir, "scan.tif");
      File.WriteAllBytes(tiff, Samples.Tiff(false, 1, 1));
      using (PdfInfo pdf = PdfInfo.Open(Samples.Pdf(Path.Combine(dir, "info.pdf"), 1, "x", "Annual report", "Jane Roe")))
      using (PdfInfo scan = PdfInfo.Open(tiff))
      {
        Assert.Equal("Annual report", pdf.Title);
        Assert.Equal("Jane Roe", pdf.Author);
        Assert.Equal("", pdf.Subject);
        Assert.Equal("", scan.Title);
        Assert.Equal("", scan.Producer);
        Assert.Equal("", scan.Creator);
      }
    }
  }
}
