/*
 * Checks the PDF page operations, merge, split, encryption and compression, each run as a single
 * command and verified by reading page texts back. Four builds a four-page PDF whose pages read
 * Page one through Page four, so the page order of an output can be compared as text. Failing
 * cases must end with result 0, and some must also carry an error or leave no target.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Pdfcore.Tests
{
    public class KPdfOperateTests
    {
        private string m_strDir = KTestUtil.NewDir();

        private string Four()
        {
            return KTestUtil.MakePdf(Path.Combine(m_strDir, "four.pdf"), null, "Page one", "Page two", "Page three", "Page four");
        }

        [Fact]
        public void PickupPagesKeepsRequestedOrder()
        {
            string strTarget = Path.Combine(m_strDir, "out.pdf");
            // Pages 3 and 1 are requested in that order, and the output must keep it.
            var d = KTestUtil.Run(new { cmd = "pdf_pickup_pages", source_path = Four(), target_path = strTarget, pages = new[] { 3, 1 } });
            d.AssertOk();
            Assert.Equal(new[] { "Page three", "Page one" }, KTestUtil.PdfTexts(strTarget));
            // Picking two pages reports 0, 40, 80, 100: a start, a step of 40 for each page, and a
            // final 100.
            Assert.Equal(new[] { 0, 40, 80, 100 }, d.m_progress);
        }

        [Fact]
        public void DeletePagesAndOutOfRange()
        {
            string strTarget = Path.Combine(m_strDir, "out.pdf");
            // Deleting pages 2 and 4 leaves pages 1 and 3.
            var d = KTestUtil.Run(new { cmd = "pdf_delete_pages", source_path = Four(), target_path = strTarget, pages = new[] { 2, 4 } });
            d.AssertOk();
            Assert.Equal(new[] { "Page one", "Page three" }, KTestUtil.PdfTexts(strTarget));

            // A page beyond the four fails the task with an error.
            d = KTestUtil.Run(new { cmd = "pdf_delete_pages", source_path = Four(), target_path = strTarget, pages = new[] { 9 } });
            Assert.Equal(0, d.Final.Value<int>("result"));
            Assert.NotNull(d.Final["error"]);
        }

        [Fact]
        public void MergeInOrderAndMissingSource()
        {
            string strA = KTestUtil.MakePdf(Path.Combine(m_strDir, "a.pdf"), null, "A1", "A2");
            string strB = KTestUtil.MakePdf(Path.Combine(m_strDir, "b.pdf"), null, "B1", "B2", "B3");
            string strTarget = Path.Combine(m_strDir, "out.pdf");
            var d = KTestUtil.Run(new { cmd = "pdf_merge", target_path = strTarget, files = new[] { new { path = strA }, new { path = strB } } });
            d.AssertOk();
            Assert.Equal(new[] { "A1", "A2", "B1", "B2", "B3" }, KTestUtil.PdfTexts(strTarget));

            string strTarget2 = Path.Combine(m_strDir, "out2.pdf");
            // A missing second source fails the merge and leaves no partial target file.
            d = KTestUtil.Run(new { cmd = "pdf_merge", target_path = strTarget2, files = new[] { new { path = strA }, new { path = strA + "x" } } });
            Assert.Equal(0, d.Final.Value<int>("result"));
            Assert.False(File.Exists(strTarget2));
        }

        [Fact]
        public void SplitWritesOneFileAPage()
        {
            // Each listed page goes to its own file, named pageN.pdf by its source page number.
            var d = KTestUtil.Run(new { cmd = "pdf_split", source_path = Four(), target_dir = m_strDir, pages = new[] { 1, 3 } });
            d.AssertOk();
            Assert.Equal(new[] { "Page one" }, KTestUtil.PdfTexts(Path.Combine(m_strDir, "page1.pdf")));
            Assert.Equal(new[] { "Page three" }, KTestUtil.PdfTexts(Path.Combine(m_strDir, "page3.pdf")));
        }

        [Fact]
        public void EncryptThenDecrypt()
        {
            string strLocked = Path.Combine(m_strDir, "locked.pdf");
            string strOpen = Path.Combine(m_strDir, "open.pdf");
            var d = KTestUtil.Run(new { cmd = "pdf_encrypt", source_path = Four(), target_path = strLocked, password = "secret" });
            d.AssertOk();
            // The raw file names the AESV2 crypt filter, which is AES-128 in the PDF standard.
            Assert.Contains("/AESV2", File.ReadAllText(strLocked));
            // Reading the file without the password must throw.
            Assert.ThrowsAny<System.Exception>(() => KTestUtil.PdfTexts(strLocked));
            Assert.Equal("Page two", KTestUtil.PdfTexts(strLocked, "secret")[1]);

            // A wrong password fails the decryption with an error.
            d = KTestUtil.Run(new { cmd = "pdf_decrypt", source_path = strLocked, target_path = strOpen, password = "wrong" });
            Assert.Equal(0, d.Final.Value<int>("result"));
            Assert.NotNull(d.Final["error"]);

            d = KTestUtil.Run(new { cmd = "pdf_decrypt", source_path = strLocked, target_path = strOpen, password = "secret" });
            d.AssertOk();
            Assert.Equal(4, KTestUtil.PdfTexts(strOpen).Length);
        }

        [Fact]
        public void ExtractImagesAsJpeg()
        {
            // A JPEG and a PNG sit on separate pages; both must come out as JPEG files named
            // page<page>_<index>.jpg, keeping their widths of 64 and 40.
            string strJpg = KTestUtil.MakeImage(Path.Combine(m_strDir, "a.jpg"), 64, 48, ImageFormat.Jpeg);
            string strPng = KTestUtil.MakeImage(Path.Combine(m_strDir, "b.png"), 40, 30, ImageFormat.Png);
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "img.pdf"), null, new[] { "one", "two" }, new[] { strJpg, strPng });
            var d = KTestUtil.Run(new { cmd = "pdf_extract_images", source_path = strPdf, target_dir = m_strDir, pages = new[] { 1, 2 } });
            d.AssertOk();
            using (var img = System.Drawing.Image.FromFile(Path.Combine(m_strDir, "page1_1.jpg")))
            {
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                Assert.Equal(64, img.Width);
            }
            using (var img = System.Drawing.Image.FromFile(Path.Combine(m_strDir, "page2_1.jpg")))
            {
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                Assert.Equal(40, img.Width);
            }
        }

        [Fact]
        public void CompressShrinksLargeJpegAndKeepsText()
        {
            // A 1600 by 1200 JPEG on the first page gives every compress type something to shrink,
            // while both pages' texts must remain.
            string strJpg = KTestUtil.MakeJpeg(Path.Combine(m_strDir, "big.jpg"), 1600, 1200);
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, new[] { "first", "second" }, new[] { strJpg, null });
            foreach (int nType in new[] { 1, 2, 3 })
            {
                string strTarget = Path.Combine(m_strDir, "out" + nType + ".pdf");
                var d = KTestUtil.Run(new { cmd = "pdf_compress", source_path = strPdf, target_path = strTarget, compress_type = nType });
                d.AssertOk();
                Assert.Equal(new[] { "first", "second" }, KTestUtil.PdfTexts(strTarget));
                Assert.True(new FileInfo(strTarget).Length < new FileInfo(strPdf).Length);
            }
            // After the runs, no directory whose name starts with src may remain under TEMP.
            Assert.Empty(Directory.GetDirectories(System.Environment.GetEnvironmentVariable("TEMP"), "src*"));
        }
    }
}
