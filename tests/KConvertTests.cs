/*
 * Checks PDF-to-image conversion for each output format, then password handling and a missing
 * source for that conversion, and finally the reverse path from images to a PDF. Each result is
 * read back with System.Drawing or PdfPig to check its format, size and page count.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Pdfcore.Tests
{
    public class KConvertTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        private string m_strDir = KTestUtil.NewDir();

        [Fact]
        public void PdfToImagesInEachFormat()
        {
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "three.pdf"), null, "one", "two", "three");
            // Each extension is paired with the RawFormat the written file must report.
            var formats = new[] { ("png", ImageFormat.Png), ("jpg", ImageFormat.Jpeg), ("bmp", ImageFormat.Bmp), ("tif", ImageFormat.Tiff), ("gif", ImageFormat.Gif) };
            foreach (var (strExt, format) in formats)
            {
                string strOut = Directory.CreateDirectory(Path.Combine(m_strDir, strExt)).FullName;
                // The command name is built from the extension, and the pages are expected as
                // pageN.ext in the target directory.
                var d = KTestUtil.Run(new { cmd = "pdf_to_" + strExt, source_path = strPdf, target_dir = strOut });
                d.AssertOk();
                // Every progress value sent must lie between 0 and 100.
                Assert.All(d.m_progress, p => Assert.InRange(p, 0, 100));
                for (int i = 1; i <= 3; i++)
                {
                    using (var img = System.Drawing.Image.FromFile(Path.Combine(strOut, "page" + i + "." + strExt)))
                    {
                        Assert.Equal(format, img.RawFormat);
                        Assert.True(img.Width > 1000);
                    }
                }
            }
        }

        [Fact]
        public void PdfToJpgWithPasswordAndMissingSource()
        {
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "locked.pdf"), "pw", "one");
            KTestUtil.Run(new { cmd = "pdf_to_jpg", source_path = strPdf, password = "pw", target_dir = m_strDir }).AssertOk();
            Assert.True(File.Exists(Path.Combine(m_strDir, "page1.jpg")));

            // A wrong password makes the task end with result 0.
            var d = KTestUtil.Run(new { cmd = "pdf_to_jpg", source_path = strPdf, password = "bad", target_dir = m_strDir });
            Assert.Equal(0, d.Final.Value<int>("result"));

            // A source that does not exist fails, and its error text contains "No such file".
            d = KTestUtil.Run(new { cmd = "pdf_to_png", source_path = strPdf + ".none", target_dir = m_strDir });
            Assert.Equal(0, d.Final.Value<int>("result"));
            Assert.Contains("No such file", d.Final.Value<string>("error"));
        }

        [Fact]
        public void ImagesToPdfOnePageEach()
        {
            string strA = KTestUtil.MakeImage(Path.Combine(m_strDir, "a.png"), 200, 100, ImageFormat.Png);
            string strB = KTestUtil.MakeImage(Path.Combine(m_strDir, "b.bmp"), 50, 80, ImageFormat.Bmp);
            string strTarget = Path.Combine(m_strDir, "out.pdf");
            // Each image becomes one page sized to it: the 200 by 100 PNG gives page width 200,
            // and the 50 by 80 BMP gives page height 80 with a single image on that page.
            KTestUtil.Run(new { cmd = "png_to_pdf", target_path = strTarget, files = new[] { new { path = strA }, new { path = strB } } }).AssertOk();
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(strTarget))
            {
                Assert.Equal(2, doc.NumberOfPages);
                Assert.Equal(200, doc.GetPage(1).Width);
                Assert.Equal(80, doc.GetPage(2).Height);
                Assert.Single(doc.GetPage(2).GetImages());
            }
        }
    }
}
