/*
 * Counts the pages of generated TIFFs through PdfInfo.PageCount, which must walk the IFD chain in
 * either byte order, with strip tables inside the entry or stored elsewhere in the file, give zero
 * for a file that only carries a TIFF name, and stop when the chain loops back.
 */
using System;
using System.IO;
using PDFFunctionsITXTSharp;
using Xunit;

namespace PagesCount.Tests
{
  public class TiffTests
  {
    private static int PageCount(string name, byte[] bytes)
    {
      string path = Path.Combine(Samples.Folder(), name);
      File.WriteAllBytes(path, bytes);
      using (PdfInfo info = PdfInfo.Open(path))
      {
        return info.PageCount;
      }
    }

    [Theory]
    [InlineData(false, "scan.tif", 1)]
    [InlineData(true, "scan.tiff", 1)]
    [InlineData(false, "strips.tiff", 3)]
    [InlineData(true, "strips.tif", 3)]
    public void CountsEveryPageInEitherByteOrder(bool bigEndian, string name, int strips)
    {
      Assert.Equal(4, PageCount(name, Samples.Tiff(bigEndian, 4, strips)));
    }

    [Fact]
    public void AFileThatIsNoTiffCountsNoPage()
    {
      Assert.Equal(0, PageCount("fake.tif", System.Text.Encoding.ASCII.GetBytes("not a tiff at all")));
    }

    [Fact]
    public void AnIfdChainThatPointsBackEnds()
    {
      // The header keeps the first IFD's offset at bytes 4 to 7 in the file's own byte order, so
      // copying them over the last next-offset makes a valid pointer back to page one.
      byte[] tiff = Samples.Tiff(true, 3, 1);
      // The last IFD's next offset, the file's last four bytes, points back at the first IFD.
      Array.Copy(tiff, 4, tiff, tiff.Length - 4, 4);
      Assert.Equal(3, PageCount("loop.tif", tiff));
    }
  }
}
