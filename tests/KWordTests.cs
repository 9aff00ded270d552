/*
 * Tests the Word jobs (file info, page extraction, merging, picture compression, and conversion to
 * and from PDF and text) by running them through KTestUtil.Run. Docx builds a three-page document
 * whose second page starts with a 300 × 300 noise picture. LibreOffice makes .doc copies of it and
 * turns Word output back into PDF for page checks. Results are read back either as paragraph
 * texts, where "\f" marks a page break, or as PDF page texts.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Pdfcore.Tests
{
    public class KWordTests
    {
        private string m_strDir = KTestUtil.NewDir();

        private string Docx(string strName = "three.docx")
        {
            // Each call rewrites pic.png and the docx in this test's folder; the noise picture
            // makes the image part large.
            string strPng = KTestUtil.MakeImage(Path.Combine(m_strDir, "pic.png"), 300, 300, ImageFormat.Png);
            return KOfficeFiles.MakeDocx(Path.Combine(m_strDir, strName), strPng, "Page one", "Page two", "Page three");
        }

        private int PageCount(string strPath)
        {
            var d = KTestUtil.Run(new { cmd = "get_file_info", files = new[] { new { path = strPath } } });
            // The job's second message carries the file info. If the final result is not 1, the
            // expected 0 meets -2, so one assertion checks both success and is_encrypted 0.
            Assert.Equal(0, d.Final.Value<int>("result") == 1 ? d.m_results[1].Value<int>("is_encrypted") : -2);
            return d.m_results[1].Value<int>("page_count");
        }

        [Fact]
        public void FileInfoOfDocxDocAndEncrypted()
        {
            string strDocx = Docx();
            Assert.Equal(3, PageCount(strDocx));
            // The .doc copy made by LibreOffice must report the same three pages.
            Assert.Equal(3, PageCount(KOfficeFiles.Soffice(strDocx, "doc", m_strDir)));

            string strLocked = KOfficeFiles.MakeEncrypted(Path.Combine(m_strDir, "locked.docx"));
            var d = KTestUtil.Run(new { cmd = "get_file_info", files = new[] { new { path = strLocked } } });
            // There is no AssertOk here; only the is_encrypted flag of the compound file is
            // checked.
            Assert.Equal(1, d.m_results[1].Value<int>("is_encrypted"));
        }

        [Fact]
        public void ExtractPagesLeavesNoBreakFromTheCut()
        {
            string strTarget = Path.Combine(m_strDir, "out.docx");
            KTestUtil.Run(new { cmd = "word_extract_pages", source_path = Docx(), target_path = strTarget, pages = new[] { 3, 1 } }).AssertOk();
            // Expected: pages in the order requested, joined by one break paragraph, with no break
            // after the last.
            Assert.Equal(new[] { "Page three", "\f", "Page one" }, KOfficeFiles.DocxParagraphs(strTarget));

            // A break at the end of a run with text: the text stays, the break goes.
            KTestUtil.Run(new { cmd = "word_extract_pages", source_path = Docx(), target_path = strTarget, pages = new[] { 2 } }).AssertOk();
            // The empty string is the picture paragraph that opens page two.
            Assert.Equal(new[] { "", "Page two" }, KOfficeFiles.DocxParagraphs(strTarget));

            var d = KTestUtil.Run(new { cmd = "word_extract_pages", source_path = Docx(), target_path = strTarget, pages = new[] { 4 } });
            // Asking for page 4 of a three-page file makes the job report result 0.
            Assert.Equal(0, d.Final.Value<int>("result"));
        }

        [Fact]
        public void MergeKeepsOrderAndPictures()
        {
            string strSecond = KOfficeFiles.MakeDocx(Path.Combine(m_strDir, "b.docx"), null, "Second doc");
            string strTarget = Path.Combine(m_strDir, "out.docx");
            KTestUtil.Run(new { cmd = "word_merge", target_path = strTarget, files = new[] { new { path = Docx() }, new { path = strSecond } } }).AssertOk();
            // Trimming "\f" and dropping empty strings leaves only page texts, so break and
            // picture paragraphs do not affect the order check.
            var texts = KOfficeFiles.DocxParagraphs(strTarget).Select(t => t.Trim('\f')).Where(t => t.Length > 0).ToArray();
            Assert.Equal(new[] { "Page one", "Page two", "Page three", "Second doc" }, texts);
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(strTarget, false))
            {
                // The second file has no picture, so exactly one image part means the first file's
                // picture came through once.
                Assert.Single(doc.MainDocumentPart.ImageParts);
            }
        }

        [Fact]
        public void CompressReencodesPictures()
        {
            string strSource = Docx();
            long nBefore;
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(strSource, false))
                nBefore = doc.MainDocumentPart.ImageParts.Single().GetStream().Length;
            // Both compress_type 1 and 3 are run; the file sizes are compared after the loop.
            foreach (int nType in new[] { 1, 3 })
            {
                string strTarget = Path.Combine(m_strDir, "out" + nType + ".docx");
                KTestUtil.Run(new { cmd = "compress_word", source_path = strSource, target_path = strTarget, compress_type = nType }).AssertOk();
                // The break at the end of page two's run must survive recompression.
                Assert.Contains("Page two\f", KOfficeFiles.DocxParagraphs(strTarget));
                using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(strTarget, false))
                using (var img = System.Drawing.Image.FromStream(doc.MainDocumentPart.ImageParts.Single().GetStream()))
                {
                    Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                }
            }
            // Type 3 must give the smaller file, and type 1 must still be smaller than the
            // PNG-based source.
            Assert.True(new FileInfo(Path.Combine(m_strDir, "out3.docx")).Length < new FileInfo(Path.Combine(m_strDir, "out1.docx")).Length);
            Assert.True(new FileInfo(Path.Combine(m_strDir, "out1.docx")).Length < new FileInfo(strSource).Length);
        }

        [Fact]
        public void ConversionsBetweenWordTextAndPdf()
        {
            string strDocx = Docx();
            string strTxt = Path.Combine(m_strDir, "plain.txt");
            File.WriteAllText(strTxt, "Some plain text");
            string strDoc = KOfficeFiles.Soffice(strDocx, "doc", m_strDir);
            // Each tuple holds a command, its source file and a text the PDF must contain.
            foreach (var (strCmd, strSource, strText) in new[] { ("docx_to_pdf", strDocx, "Page three"), ("doc_to_pdf", strDoc, "Page two"), ("txt_to_pdf", strTxt, "Some plain text") })
            {
                string strPdf = Path.Combine(m_strDir, strCmd + ".pdf");
                KTestUtil.Run(new { cmd = strCmd, source_path = strSource, target_path = strPdf }).AssertOk();
                // Spaces are removed on both sides, so the check does not depend on how extraction
                // spaces words.
                Assert.Contains(strText.Replace(" ", ""), string.Concat(KTestUtil.PdfTexts(strPdf)).Replace(" ", ""));
            }

            var texts = new[] { "Hello from PDF", "Second page", "Third page" };
            string strSourcePdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, texts);
            foreach (string strExt in new[] { "docx", "doc" })
            {
                // Each PDF page is a Word page of its own, as LibreOffice lays the document out.
                string strWord = Path.Combine(m_strDir, "fromPdf." + strExt);
                KTestUtil.Run(new { cmd = "pdf_to_" + strExt, source_path = strSourcePdf, target_path = strWord }).AssertOk();
                // LibreOffice prints the Word output back to PDF in a fresh folder, and that PDF
                // is read page by page.
                string[] pages = KTestUtil.PdfTexts(KOfficeFiles.Soffice(strWord, "pdf", KTestUtil.NewDir()));
                Assert.Equal(texts.Select(t => t.Replace(" ", "")), pages.Select(t => t.Replace(" ", "")));
            }

            string strTextOut = Path.Combine(m_strDir, "out.txt");
            KTestUtil.Run(new { cmd = "pdf_to_txt", source_path = strSourcePdf, target_path = strTextOut }).AssertOk();
            string strAll = File.ReadAllText(strTextOut);
            // Page one's text must come before page two's in the text output.
            Assert.True(strAll.IndexOf("Hello from PDF") < strAll.IndexOf("Second page"));

            var d = KTestUtil.Run(new { cmd = "docx_to_pdf", source_path = strDocx + ".none", target_path = strTextOut });
            // A source path that does not exist fails with result 0 and an error field, which is
            // set when the job passes info text.
            Assert.Equal(0, d.Final.Value<int>("result"));
            Assert.NotNull(d.Final["error"]);
        }
    }
}
