/*
 * Tests the watermark and preview jobs by running them through KTestUtil.Run on generated PDFs and
 * measuring the output with PdfPig or System.Drawing. Text builds a fixed task: red SECRET text on
 * page 1 only, with the command, paths, alignment, multi-line and background flags set by the
 * caller. Positions are checked in PDF points from the bottom-left corner of an A4 page 595 points
 * wide and 842 tall.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Xunit;

namespace Pdfcore.Tests
{
    public class KWaterMarkTests
    {
        /// <summary>
        /// Each test gets its own folder, since xUnit creates a new class instance for every test.
        /// </summary>
        private string m_strDir = KTestUtil.NewDir();

        private object Text(string strCmd, string strSource, string strTarget, int nVertical, int nHorizontal, int nMultiLine, int nBackground)
        {
            // In these tests alignment 1 means top or left, 2 the middle and 3 bottom or right.
            return new
            {
                cmd = strCmd, source_path = strSource, target_path = strTarget, pages = new[] { 1 }, watermark_type = 1,
                watermark_text = "SECRET", font = 4, font_size = 40, font_color_a = 255, font_color_r = 255, font_color_g = 0, font_color_b = 0,
                opacity = 0.5, rotate = 0, multi_line = nMultiLine, is_background = nBackground,
                vertical_alignment = nVertical, horizontal_alignment = nHorizontal, preview_width = 300,
            };
        }

        [Fact]
        public void TextWatermarkFollowsAlignmentOnListedPages()
        {
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, "one", "two");
            string strTarget = Path.Combine(m_strDir, "top_left.pdf");
            KTestUtil.Run(Text("pdf_add_watermark", strPdf, strTarget, 1, 1, 0, 0)).AssertOk();
            using (var doc = PdfDocument.Open(strTarget))
            {
                var word = doc.GetPage(1).GetWords().Single(w => w.Text == "SECRET");
                // PdfPig measures from the bottom-left, so a Top above 760 on the 842-point page
                // puts the word against the top edge.
                Assert.True(word.BoundingBox.Left < 10 && word.BoundingBox.Top > 760, word.BoundingBox.ToString());
                // pages lists only page 1, so page 2 must stay unmarked.
                Assert.DoesNotContain("SECRET", doc.GetPage(2).Text);
            }

            strTarget = Path.Combine(m_strDir, "bottom_right.pdf");
            KTestUtil.Run(Text("pdf_add_watermark", strPdf, strTarget, 3, 3, 0, 0)).AssertOk();
            using (var doc = PdfDocument.Open(strTarget))
            {
                var word = doc.GetPage(1).GetWords().Single(w => w.Text == "SECRET");
                // A Right above 590 of the 595-point width and a Bottom under 30 place the word in
                // the bottom-right corner.
                Assert.True(word.BoundingBox.Right > 590 && word.BoundingBox.Bottom < 30, word.BoundingBox.ToString());
            }
        }

        [Fact]
        public void MultiLineAndBackground()
        {
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, "one");
            string strTarget = Path.Combine(m_strDir, "multi.pdf");
            KTestUtil.Run(Text("pdf_add_watermark", strPdf, strTarget, 1, 1, 1, 1)).AssertOk();
            using (var doc = PdfDocument.Open(strTarget))
            {
                var page = doc.GetPage(1);
                // Multi-line tiling gives nine copies of the word on this page.
                Assert.Equal(9, page.GetWords().Count(w => w.Text == "SECRET"));
                // Drawn first, so behind the page's own text.
                Assert.StartsWith("SECRET", page.Text);
            }
        }

        [Fact]
        public void ImageWatermarkSizes()
        {
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, "one");
            string strPng = KTestUtil.MakeImage(Path.Combine(m_strDir, "mark.png"), 120, 60, ImageFormat.Png);
            string strTarget = Path.Combine(m_strDir, "img.pdf");
            KTestUtil.Run(new { cmd = "pdf_add_watermark", source_path = strPdf, target_path = strTarget, pages = new[] { 1 }, watermark_type = 0, image_watermark_path = strPng, is_orgin_size = 1, opacity = 1.0 }).AssertOk();
            using (var doc = PdfDocument.Open(strTarget))
            {
                // With is_orgin_size set, the 120-pixel-wide picture is placed 120 points wide;
                // precision 1 compares to one decimal place.
                Assert.Equal(120, doc.GetPage(1).GetImages().Single().BoundingBox.Width, 1);
            }

            KTestUtil.Run(new { cmd = "pdf_add_watermark", source_path = strPdf, target_path = strTarget, pages = new[] { 1 }, watermark_type = 0, image_watermark_path = strPng, size_scale = 50, opacity = 0.5 }).AssertOk();
            using (var doc = PdfDocument.Open(strTarget))
            {
                var bounds = doc.GetPage(1).GetImages().Single().BoundingBox;
                // Half the A4 page's width, at the picture's aspect ratio.
                Assert.Equal(297.5, bounds.Width, 1);
                // 297.5 × 60 / 120 = 148.75, which keeps the 120-by-60 picture's 2:1 shape.
                Assert.Equal(148.75, bounds.Height, 1);
            }

            var d = KTestUtil.Run(new { cmd = "pdf_add_watermark", source_path = strPdf, target_path = strTarget, pages = new[] { 1 }, watermark_type = 0, image_watermark_path = strPdf });
            // Passing a PDF as the watermark image fails with this exact error text in the final
            // message.
            Assert.Equal("water mask file is incorrect.", d.Final.Value<string>("error"));
        }

        [Fact]
        public void PreviewIsPngOfFirstPage()
        {
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, "one", "two");
            string strTarget = Path.Combine(m_strDir, "preview.png");
            KTestUtil.Run(Text("pdf_watermark_preview", strPdf, strTarget, 2, 2, 0, 0)).AssertOk();
            using (var img = new System.Drawing.Bitmap(strTarget))
            {
                Assert.Equal(ImageFormat.Png, img.RawFormat);
                // The width is the task's preview_width.
                Assert.Equal(300, img.Width);
                // The height keeps A4's proportions: 300 × 842 / 595 ≈ 424.5, and the test expects
                // 424. Row 212 is its middle, and the scan covers x from 100 to 199, where red at
                // opacity 0.5 over white comes to about (255, 128, 128).
                Assert.Equal(424, img.Height);
                // Half-transparent red text in the middle of the page.
                Assert.Contains(Enumerable.Range(100, 100).Select(x => img.GetPixel(x, 212)), c => c.R > 200 && c.G < 180);
            }
        }
    }
}
