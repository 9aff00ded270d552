/*
 * Checks the info commands on PDFs and images: encryption and password flags, page counts and
 * pdf_canto_cad, and, when check_img_pdf is set, the image-PDF and unreadable-PDF flags. Info runs
 * one get_file_info request and returns the detailed result of its single file. Other tests check
 * the results of each file in a multi-file request, and the scan command that sorts a directory's
 * files into list files.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Pdfcore.Tests
{
    public class KFileInfoTests
    {
        private string m_strDir = KTestUtil.NewDir();

        /// <summary>
        /// The password defaults to null and check_img_pdf to 0, so a plain call leaves the image
        /// checks off.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject Info(string strPath, string strPassword = null, int nCheck = 0)
        {
            var d = KTestUtil.Run(new { cmd = "get_file_info", password = strPassword, check_img_pdf = nCheck, files = new[] { new { path = strPath } } });
            // The second result of the file carries every field.
            return d.m_results[d.m_results.Count - 2];
        }

        [Fact]
        public void FileInfoOfPdfsAndImage()
        {
            string strPlain = KTestUtil.MakePdf(Path.Combine(m_strDir, "plain.pdf"), null, "a", "b");
            string strLocked = KTestUtil.MakePdf(Path.Combine(m_strDir, "locked.pdf"), "pw", "a", "b", "c");
            string strPng = KTestUtil.MakeImage(Path.Combine(m_strDir, "a.png"), 10, 10, ImageFormat.Png);

            var info = Info(strPlain);
            // An unencrypted PDF gives is_encrypted 0, is_pwd_correct -1, 2 pages and
            // pdf_canto_cad 1.
            Assert.Equal(new[] { 0, -1, 2, 1 }, new[] { info.Value<int>("is_encrypted"), info.Value<int>("is_pwd_correct"), info.Value<int>("page_count"), info.Value<int>("pdf_canto_cad") });
            info = Info(strLocked, "pw");
            Assert.Equal(new[] { 1, 1, 3, 1 }, new[] { info.Value<int>("is_encrypted"), info.Value<int>("is_pwd_correct"), info.Value<int>("page_count"), info.Value<int>("pdf_canto_cad") });
            info = Info(strLocked, "bad");
            // A wrong password gives page count -1 and pdf_canto_cad 0, though encryption is still
            // detected.
            Assert.Equal(new[] { 1, 0, -1, 0 }, new[] { info.Value<int>("is_encrypted"), info.Value<int>("is_pwd_correct"), info.Value<int>("page_count"), info.Value<int>("pdf_canto_cad") });
            info = Info(strPng);
            // A PNG gives is_encrypted -1 and page count 1.
            Assert.Equal(new[] { -1, 1, 0 }, new[] { info.Value<int>("is_encrypted"), info.Value<int>("page_count"), info.Value<int>("pdf_canto_cad") });

            var d = KTestUtil.Run(new { cmd = "get_files_info", files = new[] { new { path = strPlain }, new { path = strPng } } });
            d.AssertOk();
            // Two files give five results, which matches two per file plus one final message;
            // indices 1, 3 and 5 below follow the same pattern.
            Assert.Equal(5, d.m_results.Count);
        }

        [Fact]
        public void ImagePdfRules()
        {
            string strPng = KTestUtil.MakeImage(Path.Combine(m_strDir, "a.png"), 20, 20, ImageFormat.Png);
            string strText = KTestUtil.MakePdf(Path.Combine(m_strDir, "text.pdf"), null, "The first page of text", "Another page with words");
            // The first page is only a picture, and the second is a picture with a short word.
            string strPicture = KTestUtil.MakePdf(Path.Combine(m_strDir, "pic.pdf"), null, new[] { null, "short" }, new[] { strPng, strPng });
            // The same line on every page makes an image PDF at four pages but not at three, as
            // the checks below show.
            string strRepeated = KTestUtil.MakePdf(Path.Combine(m_strDir, "rep.pdf"), null, Enumerable.Repeat("A scanned running header", 4).ToArray());
            string strOnceRepeated = KTestUtil.MakePdf(Path.Combine(m_strDir, "rep3.pdf"), null, Enumerable.Repeat("A scanned running header", 3).ToArray());
            // Cyrillic text on the first page is the case that is_unreadable_pdf flags.
            string strUnreadable = KTestUtil.MakePdf(Path.Combine(m_strDir, "ru.pdf"), null, "Съешь же ещё этих мягких булок", "Another page with words");

            Assert.Equal(0, Info(strText, nCheck: 1).Value<int>("is_image_pdf"));
            Assert.Equal(0, Info(strText, nCheck: 1).Value<int>("is_unreadable_pdf"));
            Assert.Equal(1, Info(strPicture, nCheck: 1).Value<int>("is_image_pdf"));
            Assert.Equal(1, Info(strRepeated, nCheck: 1).Value<int>("is_image_pdf"));
            Assert.Equal(0, Info(strOnceRepeated, nCheck: 1).Value<int>("is_image_pdf"));
            Assert.Equal(1, Info(strUnreadable, nCheck: 1).Value<int>("is_unreadable_pdf"));
            // Without check_img_pdf the flag reads -1.
            Assert.Equal(-1, Info(strText).Value<int>("is_image_pdf"));

            // Each file of a request reports its own flags and error.
            string strBroken = Path.Combine(m_strDir, "broken.pdf");
            File.WriteAllText(strBroken, "no pdf");
            var d = KTestUtil.Run(new { cmd = "get_files_info", check_img_pdf = 1, files = new[] { new { path = strBroken }, new { path = strPicture }, new { path = strPng } } });
            // Results 1, 3 and 5 belong to the three files in order; the broken file's error does
            // not stop the picture PDF from being checked.
            Assert.NotNull(d.m_results[1]["error"]);
            Assert.Null(d.m_results[3]["error"]);
            Assert.Equal(1, d.m_results[3].Value<int>("is_image_pdf"));
            // The PNG gets -1 because it is not a PDF.
            Assert.Equal(-1, d.m_results[5].Value<int>("is_image_pdf"));
        }

        [Fact]
        public void ScanImagePdfSortsFiles()
        {
            string strPng = KTestUtil.MakeImage(Path.Combine(m_strDir, "a.png"), 20, 20, ImageFormat.Png);
            string strScan = Directory.CreateDirectory(Path.Combine(m_strDir, "scan")).FullName;
            string strText = KTestUtil.MakePdf(Path.Combine(strScan, "text.pdf"), null, "The first page of text");
            string strPicture = KTestUtil.MakePdf(Path.Combine(strScan, "pic.pdf"), null, new string[] { null }, new[] { strPng });
            string strTxt = Path.Combine(strScan, "note.txt");
            File.WriteAllText(strTxt, "x");
            string strOut = Path.Combine(m_strDir, "list");

            // PDFs go to the output list in any order, so the lines are sorted before comparing;
            // other files go to a second list whose path adds "other" to output_path.
            KTestUtil.Run(new { cmd = "scan_image_pdf", dir_path = strScan, output_path = strOut }).AssertOk();
            Assert.Equal(new[] { strPicture, strText }, File.ReadAllLines(strOut).OrderBy(s => s));
            Assert.Equal(new[] { strTxt }, File.ReadAllLines(strOut + "other"));

            var d = KTestUtil.Run(new { cmd = "scan_image_pdf", dir_path = strScan + "x", output_path = strOut });
            // A scan directory that does not exist fails with the "file not exist." error.
            Assert.Equal("file not exist.", d.Final.Value<string>("error"));
            // A list that can't be written fails the task.
            d = KTestUtil.Run(new { cmd = "scan_image_pdf", dir_path = strScan, output_path = Path.Combine(m_strDir, "missing", "list") });
            Assert.Equal(0, d.Final.Value<int>("result"));
        }
    }
}
