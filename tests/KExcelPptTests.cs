/*
 * Tests the spreadsheet and presentation commands: file info, extracting sheets or slides by page
 * number, compressing embedded pictures, merging presentations, and conversions to and from PDF.
 * Workbooks are built with NPOI in either format. Presentations are converted from a PDF by
 * LibreOffice and then edited with the Open XML SDK to add a background picture. Results are read
 * back through NPOI, the Open XML SDK or PDF text, so sheet names, values, slide texts and picture
 * sizes can be compared.
 */
using DocumentFormat.OpenXml.Packaging;
using NPOI.SS.UserModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using P = DocumentFormat.OpenXml.Presentation;

namespace Pdfcore.Tests
{
    public class KExcelPptTests
    {
        private string m_strDir = KTestUtil.NewDir();

        /// <summary>
        /// Always writes the same pic.jpg, so each call overwrites it; the compression checks
        /// compare against this 400 by 300 file.
        /// </summary>
        private string Jpeg()
        {
            return KTestUtil.MakeJpeg(Path.Combine(m_strDir, "pic.jpg"), 400, 300);
        }

        /// <summary>
        /// Three named sheets with a value each; the second holds a JPEG picture.
        /// </summary>
        private string Workbook(string strName)
        {
            // The extension picks the format: .xlsx gives XSSF, and anything else gives the binary
            // HSSF format.
            IWorkbook wb = strName.EndsWith(".xlsx") ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
            foreach (string strSheet in new[] { "First", "Second", "Third" })
                wb.CreateSheet(strSheet).CreateRow(0).CreateCell(0).SetCellValue("Value of " + strSheet);
            // The picture goes on the second sheet, at index 1, anchored from column 1 row 1 to
            // column 5 row 10.
            var drawing = wb.GetSheetAt(1).CreateDrawingPatriarch();
            var anchor = wb.GetCreationHelper().CreateClientAnchor();
            anchor.Col1 = 1; anchor.Row1 = 1; anchor.Col2 = 5; anchor.Row2 = 10;
            drawing.CreatePicture(anchor, wb.AddPicture(File.ReadAllBytes(Jpeg()), PictureType.JPEG));
            string strPath = Path.Combine(m_strDir, strName);
            using (var fs = File.Create(strPath))
                wb.Write(fs);
            return strPath;
        }

        /// <summary>
        /// Returns "Name:A1 text" for each sheet in order, for example "Third:Value of Third".
        /// WorkbookFactory detects either format, and a sheet lacking row 0 or cell 0 would throw
        /// here.
        /// </summary>
        private static string[] Sheets(string strPath)
        {
            using (var fs = File.OpenRead(strPath))
            {
                IWorkbook wb = WorkbookFactory.Create(fs);
                return Enumerable.Range(0, wb.NumberOfSheets).Select(i => wb.GetSheetAt(i).SheetName + ":" + wb.GetSheetAt(i).GetRow(0).GetCell(0).StringCellValue).ToArray();
            }
        }

        /// <summary>
        /// Three slides with their text from a PDF through LibreOffice; the second has a picture,
        /// the third a picture background.
        /// </summary>
        private string Pptx()
        {
            string strJpg = Jpeg();
            // Page texts and page pictures line up by index, so only the second page gets the
            // JPEG.
            string strPdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "slides.pdf"), null, new[] { "Slide one", "Slide two", "Slide three" }, new[] { null, strJpg, null });
            // LibreOffice imports the PDF as Impress slides and returns the path of the .pptx
            // written to m_strDir.
            string strPptx = KOfficeFiles.Soffice(strPdf, "pptx", m_strDir, "--infilter=impress_pdf_import");
            using (var doc = PresentationDocument.Open(strPptx, true))
            {
                // The third slide, at index 2, gets the JPEG as a stretched background, so
                // compress_ppt has a background picture to shrink.
                var slide = doc.PresentationPart.SlideParts.ElementAt(2);
                var image = slide.AddImagePart(ImagePartType.Jpeg);
                using (var fs = File.OpenRead(strJpg))
                    image.FeedData(fs);
                var cSld = slide.Slide.CommonSlideData;
                // The background is inserted at position 0 of the common slide data, because the
                // PresentationML schema puts bg before the shape tree.
                cSld.InsertAt(new P.Background(new P.BackgroundProperties(
                    new DocumentFormat.OpenXml.Drawing.BlipFill(new DocumentFormat.OpenXml.Drawing.Blip { Embed = slide.GetIdOfPart(image) }, new DocumentFormat.OpenXml.Drawing.Stretch()),
                    new DocumentFormat.OpenXml.Drawing.EffectList())), 0);
            }
            // Disposing the document, which was opened for editing, saves the background before
            // the path is returned.
            return strPptx;
        }

        private static string[] SlideTexts(string strPath)
        {
            using (var doc = PresentationDocument.Open(strPath, false))
            {
                var part = doc.PresentationPart;
                // Slides are read in the order of the slide id list rather than the order of the
                // parts, so extracted and merged slides are checked in their presented order.
                return part.Presentation.SlideIdList.Elements<P.SlideId>().Select(s => ((SlidePart)part.GetPartById(s.RelationshipId)).Slide.InnerText).ToArray();
            }
        }

        [Fact]
        public void FileInfoCountsSheetsAndSlides()
        {
            // Both workbook formats and the presentation each report 3 pages, read from the second
            // result the task sends.
            foreach (string strPath in new[] { Workbook("a.xlsx"), Workbook("a.xls"), Pptx() })
            {
                var d = KTestUtil.Run(new { cmd = "get_file_info", files = new[] { new { path = strPath } } });
                Assert.Equal(3, d.m_results[1].Value<int>("page_count"));
                Assert.Equal(0, d.m_results[1].Value<int>("is_encrypted"));
            }
            foreach (string strName in new[] { "locked.xlsx", "locked.pptx" })
            {
                // Encrypted Office files report is_encrypted 1 when no password is given.
                var d = KTestUtil.Run(new { cmd = "get_file_info", files = new[] { new { path = KOfficeFiles.MakeEncrypted(Path.Combine(m_strDir, strName)) } } });
                Assert.Equal(1, d.m_results[1].Value<int>("is_encrypted"));
            }
        }

        [Fact]
        public void ExcelExtractPagesByExtension()
        {
            foreach (string strExt in new[] { ".xlsx", ".xls" })
            {
                string strTarget = Path.Combine(m_strDir, "out" + strExt);
                // For pages 3, 9, 1, page 9 lies beyond the three sheets and is skipped while the
                // given order is kept, so the target holds Third and then First.
                KTestUtil.Run(new { cmd = "excel_extract_pages", source_path = Workbook("src" + strExt), target_path = strTarget, pages = new[] { 3, 9, 1 } }).AssertOk();
                Assert.Equal(new[] { "Third:Value of Third", "First:Value of First" }, Sheets(strTarget));
                // The first byte tells the format apart: an .xlsx is a ZIP starting with 'P', and
                // an .xls is not.
                Assert.Equal(strExt == ".xlsx", File.ReadAllBytes(strTarget)[0] == (byte)'P');
            }
        }

        [Fact]
        public void ExcelCompressKeepsSheetsAndShrinksPicture()
        {
            string strSource = Workbook("src.xlsx");
            // Each compress type is paired with a target extension, so the xlsx source is also
            // written out as .xls.
            foreach (var (nType, strExt) in new[] { (1, ".xlsx"), (3, ".xls") })
            {
                string strTarget = Path.Combine(m_strDir, "out" + nType + strExt);
                KTestUtil.Run(new { cmd = "compress_excel", source_path = strSource, target_path = strTarget, compress_type = nType }).AssertOk();
                Assert.Equal(3, Sheets(strTarget).Length);
                using (var fs = File.OpenRead(strTarget))
                {
                    // Exactly one picture must remain, with fewer bytes than the 400 by 300 source
                    // JPEG.
                    var picture = WorkbookFactory.Create(fs).GetAllPictures().Cast<IPictureData>().Single();
                    Assert.True(picture.Data.Length < File.ReadAllBytes(Path.Combine(m_strDir, "pic.jpg")).Length);
                }
            }
            // A source that is no workbook fails the task.
            var d = KTestUtil.Run(new { cmd = "compress_excel", source_path = Jpeg(), target_path = Path.Combine(m_strDir, "bad.xlsx"), compress_type = 1 });
            Assert.Equal(0, d.Final.Value<int>("result"));
        }

        [Fact]
        public void PptExtractPagesAndMerge()
        {
            string strSource = Pptx();
            string strTarget = Path.Combine(m_strDir, "out.pptx");
            // Page 9 is skipped again; the task still succeeds, but its final message carries an
            // out-of-range error.
            var d = KTestUtil.Run(new { cmd = "ppt_extract_pages", source_path = strSource, target_path = strTarget, pages = new[] { 3, 9, 1 } });
            d.AssertOk();
            Assert.Contains("out of range", d.Final.Value<string>("error"));
            var texts = SlideTexts(strTarget);
            Assert.Equal(2, texts.Length);
            Assert.Contains("Slide three", texts[0]);
            Assert.Contains("Slide one", texts[1]);

            // This .ppt comes from the two-slide result [Slide three, Slide one], so extracting
            // page 2 from it must give the slide that reads Slide one.
            string strPpt = KOfficeFiles.Soffice(strTarget, "ppt", KTestUtil.NewDir());
            KTestUtil.Run(new { cmd = "ppt_extract_pages", source_path = strPpt, target_path = Path.Combine(m_strDir, "out.ppt"), pages = new[] { 2 } }).AssertOk();
            Assert.Contains("Slide one", SlideTexts(KOfficeFiles.Soffice(Path.Combine(m_strDir, "out.ppt"), "pptx", KTestUtil.NewDir())).Single());

            string strMerged = Path.Combine(m_strDir, "merged.pptx");
            // The merge appends in file order: the three source slides, then the two extracted
            // ones, so slide 2 reads Slide two and slide 5 reads Slide one.
            KTestUtil.Run(new { cmd = "ppt_merge", target_path = strMerged, files = new[] { new { path = strSource }, new { path = strTarget } } }).AssertOk();
            texts = SlideTexts(strMerged);
            Assert.Equal(5, texts.Length);
            Assert.Contains("Slide two", texts[1]);
            Assert.Contains("Slide one", texts[4]);
            using (var doc = PresentationDocument.Open(strMerged, false))
                Assert.NotEmpty(doc.PresentationPart.SlideParts.ElementAt(1).ImageParts);
            // LibreOffice opens the merged file with all its slides.
            Assert.Equal(5, KTestUtil.PdfTexts(KOfficeFiles.Soffice(strMerged, "pdf", KTestUtil.NewDir())).Length);
        }

        [Fact]
        public void PptCompressShrinksPicturesAndBackground()
        {
            string strSource = Pptx();
            string strTarget = Path.Combine(m_strDir, "out.pptx");
            // Type 3 must keep all three slides and yield a smaller file than the source, whose
            // pictures include the third slide's background.
            KTestUtil.Run(new { cmd = "compress_ppt", source_path = strSource, target_path = strTarget, compress_type = 3 }).AssertOk();
            Assert.Equal(3, SlideTexts(strTarget).Length);
            Assert.True(new FileInfo(strTarget).Length < new FileInfo(strSource).Length);
            // A source that does not exist fails with result 0.
            var d = KTestUtil.Run(new { cmd = "compress_ppt", source_path = Path.Combine(m_strDir, "none.pptx"), target_path = strTarget, compress_type = 3 });
            Assert.Equal(0, d.Final.Value<int>("result"));
        }

        [Fact]
        public void OfficeConversionsWithPdf()
        {
            string strPdf = Path.Combine(m_strDir, "book.pdf");
            // Text from the third sheet must appear, so the PDF covers more than the first sheet.
            KTestUtil.Run(new { cmd = "xlsx_to_pdf", source_path = Workbook("a.xlsx"), target_path = strPdf }).AssertOk();
            Assert.Contains("Value of Third", string.Join(" ", KTestUtil.PdfTexts(strPdf)));
            KTestUtil.Run(new { cmd = "xls_to_pdf", source_path = Workbook("a.xls"), target_path = strPdf }).AssertOk();
            Assert.Contains("Value of First", string.Join(" ", KTestUtil.PdfTexts(strPdf)));

            string strPptx = Pptx();
            KTestUtil.Run(new { cmd = "pptx_to_pdf", source_path = strPptx, target_path = strPdf }).AssertOk();
            // The second PDF page holds the text of the second slide.
            Assert.Contains("Slide two", KTestUtil.PdfTexts(strPdf)[1]);
            string strPpt = KOfficeFiles.Soffice(strPptx, "ppt", KTestUtil.NewDir());
            KTestUtil.Run(new { cmd = "ppt_to_pdf", source_path = strPpt, target_path = strPdf }).AssertOk();
            // The .ppt made from the same presentation converts to three PDF pages.
            Assert.Equal(3, KTestUtil.PdfTexts(strPdf).Length);

            string strSourcePdf = KTestUtil.MakePdf(Path.Combine(m_strDir, "src.pdf"), null, "Hello sheet", "Second page");
            foreach (string strExt in new[] { "xls", "xlsx" })
            {
                string strTarget = Path.Combine(m_strDir, "fromPdf." + strExt);
                // PDF to workbook gives one sheet per page, named PageN, with that page's text in
                // A1.
                KTestUtil.Run(new { cmd = "pdf_to_" + strExt, source_path = strSourcePdf, target_path = strTarget }).AssertOk();
                Assert.Equal(new[] { "Page1:Hello sheet", "Page2:Second page" }, Sheets(strTarget));
            }
            string strSlides = Path.Combine(m_strDir, "fromPdf.pptx");
            KTestUtil.Run(new { cmd = "pdf_to_pptx", source_path = strSourcePdf, target_path = strSlides }).AssertOk();
            // The first slide of the PDF-to-presentation result holds the text of the first page.
            Assert.Contains("Hello sheet", SlideTexts(strSlides)[0]);
        }
    }
}
