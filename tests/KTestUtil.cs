/*
 * Helpers that let tests drive cvtcore jobs, then build and read back their files. Run turns an
 * anonymous task object into JSON, picks the job from its "cmd" field and hands it a
 * KRecordingDispatcher; afterwards that dispatcher's lists hold every message the job sent.
 * RunHost instead launches the Python host script on task files and parses the JSON on its
 * standard output. The Make* methods write PDFs, bitmaps, JPEGs, docx files and an OLE compound
 * file into folders from NewDir. PdfTexts and DocxParagraphs read results back for assertions, and
 * Soffice calls LibreOffice for the .doc and PDF conversions the tests need.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.Src;
using Pdfcore.Src.Factory;
using Pdfcore.Src.Protocol;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Pdfcore.Tests
{
    /// <summary>
    /// Records what a job sends, as the host would receive it.
    /// </summary>
    class KRecordingDispatcher : IDispatcher
    {
        /// <summary>
        /// Holds every notify, result and coverage message in the order sent, each with an "error"
        /// field added when the sender passed non-empty info text.
        /// </summary>
        public List<JObject> m_results = new List<JObject>();
        /// <summary>
        /// Keeps only the integer "progress" field of each progress message; the rest of the
        /// payload is dropped.
        /// </summary>
        public List<int> m_progress = new List<int>();

        public bool SendNotify(int nTaskId, object objContent, string strInfo)
        {
            // FromObject serializes the sender's payload, so anonymous objects and typed results
            // are both recorded as plain JSON.
            JObject j = JObject.FromObject(objContent);
            if (strInfo.Length > 0)
                j["error"] = strInfo;
            m_results.Add(j);
            return true;
        }

        public bool SendProgress(int nTaskId, object objContent, string strInfo)
        {
            m_progress.Add(JObject.FromObject(objContent).Value<int>("progress"));
            return true;
        }

        public bool SendResult(int nTaskId, object objContent, string strInfo)
        {
            // Results and notifications share one list, so Final sees whichever of them came last.
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public bool SendExit(int nTaskId, string strInfo)
        {
            // Exit messages are not recorded; tests judge a job by its last recorded message
            // instead.
            return true;
        }

        public bool SendCovInfo(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public JObject Final
        {
            // Last throws InvalidOperationException when the job sent nothing.
            get { return m_results.Last(); }
        }

        public void AssertOk()
        {
            // Passes only on result 1; the failure message is the whole final JSON, so any error
            // text shows in the test output.
            Xunit.Assert.True(Final.Value<int>("result") == 1, Final.ToString());
        }
    }

    static class KTestUtil
    {
        public static string BinDir
        {
            get { return Path.GetDirectoryName(typeof(KTestUtil).Assembly.Location); }
        }

        public static string NewDir()
        {
            // Each call gets a new folder under the system temp path, named by a 32-digit hex
            // GUID, so tests never share files; nothing here deletes it.
            string strDir = Path.Combine(Path.GetTempPath(), "cvtcore_test", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        /// <summary>
        /// Runs one task through KWorkFactory as KApp does.
        /// </summary>
        public static KRecordingDispatcher Run(object task)
        {
            JObject json = JObject.FromObject(task);
            // Enum.Parse needs "cmd" to spell a KCommandType member exactly, e.g.
            // "pdf_add_watermark"; any other string throws ArgumentException before a job is
            // built.
            KCommandType cmd = (KCommandType)Enum.Parse(typeof(KCommandType), json.Value<string>("cmd"));
            KRecordingDispatcher dispatcher = new KRecordingDispatcher();
            // The job is built with a null first argument and processed in this call as task 1, so
            // the dispatcher holds every message once this returns.
            KWorkFactory.Create(null, dispatcher, cmd).Process(1, cmd, json);
            return dispatcher;
        }

        /// <summary>
        /// Runs the host stand-in on task files and returns every message cvtcore sent it.
        /// </summary>
        public static List<JObject> RunHost(out int nExitCode, params object[] tasks)
        {
            string strDir = NewDir();
            // The host script sits four folders above the test binaries, under stubs.
            string strHost = Path.GetFullPath(Path.Combine(BinDir, "../../../../stubs/host.py"));
            // Command line: the script, then --exe with cvtcore.exe beside the tests, then one
            // quoted task file path per task.
            StringBuilder args = new StringBuilder("\"" + strHost + "\" --exe \"" + Path.Combine(BinDir, "cvtcore.exe") + "\"");
            for (int i = 0; i < tasks.Length; i++)
            {
                string strTask = Path.Combine(strDir, "task" + i + ".json");
                // Tasks are written as task0.json, task1.json and so on, in the order given, and
                // passed to the host in that order.
                File.WriteAllText(strTask, JsonConvert.SerializeObject(tasks[i]));
                args.Append(" \"" + strTask + "\"");
            }
            ProcessStartInfo info = new ProcessStartInfo("python3", args.ToString());
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Reading all of standard output before WaitForExit keeps the child from blocking
                // on a full pipe.
                string strOut = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                nExitCode = process.ExitCode;
                List<JObject> messages = new List<JObject>();
                // SupportMultipleContent lets one reader walk back-to-back JSON values; each must
                // be an object, or JObject.Load throws.
                JsonTextReader reader = new JsonTextReader(new StringReader(strOut)) { SupportMultipleContent = true };
                while (reader.Read())
                    messages.Add(JObject.Load(reader));
                return messages;
            }
        }

        /// <summary>
        /// A PDF of one page a text, in Helvetica; an image path adds the picture to that page.
        /// </summary>
        public static string MakePdf(string strPath, string strPassword, params string[] texts)
        {
            // Passes an all-null image array of the same length, so every page gets text only.
            return MakePdf(strPath, strPassword, texts, new string[texts.Length]);
        }

        public static string MakePdf(string strPath, string strPassword, string[] texts, string[] images)
        {
            Aspose.Pdf.Text.FontRepository.FindFont("DejaVu Sans", true);
            // The resolver is set only when none is installed, so later calls in the same process
            // keep the first one.
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new Aspose.Pdf.Text.FontRepository();
            PdfDocument doc = new PdfDocument();
            // One page per entry of texts; images must be at least as long, with entry i giving
            // page i's picture or null for none.
            for (int i = 0; i < texts.Length; i++)
            {
                PdfPage page = doc.AddPage();
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    if (texts[i] != null)
                        gfx.DrawString(texts[i], new XFont("DejaVu Sans", 20), XBrushes.Black, 72, 100);
                    if (images[i] != null)
                        gfx.DrawImage(XImage.FromFile(images[i]), 72, 200, 300, 300);
                }
            }
            // A null password saves the file unencrypted; otherwise it is AES-encrypted and needs
            // that user password to open.
            if (strPassword != null)
            {
                doc.SecurityHandler.SetEncryption(PdfDefaultEncryption.V4UsingAES);
                doc.SecuritySettings.UserPassword = strPassword;
            }
            doc.Save(strPath);
            return strPath;
        }

        /// <summary>
        /// A noisy picture, so that JPEG compression has work to do.
        /// </summary>
        public static string MakeImage(string strPath, int nWidth, int nHeight, System.Drawing.Imaging.ImageFormat format)
        {
            // Seed 1 makes the noise identical on every run, so the file sizes that tests compare
            // stay repeatable.
            Random random = new Random(1);
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(nWidth, nHeight))
            {
                for (int y = 0; y < nHeight; y++)
                    for (int x = 0; x < nWidth; x++)
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(x * 255 / nWidth, random.Next(256), y * 255 / nHeight));
                bmp.Save(strPath, format);
            }
            return strPath;
        }

        public static string MakeJpeg(string strPath, int nWidth, int nHeight)
        {
            // The noisy picture is first saved to strPath plus ".png", which stays on disk, then
            // re-saved as JPEG at strPath.
            using (var img = System.Drawing.Image.FromFile(MakeImage(strPath + ".png", nWidth, nHeight, System.Drawing.Imaging.ImageFormat.Png)))
            {
                // First throws if the platform offers no JPEG encoder.
                var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                var p = new System.Drawing.Imaging.EncoderParameters(1);
                // Quality 100 is the highest JPEG quality setting.
                p.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                img.Save(strPath, codec, p);
            }
            return strPath;
        }

        public static string[] PdfTexts(string strPath, string strPassword = "")
        {
            using (UglyToad.PdfPig.PdfDocument doc = UglyToad.PdfPig.PdfDocument.Open(strPath, new UglyToad.PdfPig.ParsingOptions { Password = strPassword }))
            {
                // Returns one string per page, in page order, as PdfPig extracts it.
                return doc.GetPages().Select(p => p.Text).ToArray();
            }
        }
    }
}

namespace Pdfcore.Tests
{
    using DocumentFormat.OpenXml.Packaging;

    /// <summary>
    /// Builds and inspects Word files with the Open XML SDK; LibreOffice conversion and an NPOI
    /// compound file cover the .doc and encrypted cases.
    /// </summary>
    static class KOfficeFiles
    {
        /// <summary>
        /// A docx of one page a text, the pages ended by page breaks: odd pages by a break in a
        /// paragraph of its own, even pages by a break at the end of the text's run. The picture
        /// opens the second page.
        /// </summary>
        public static string MakeDocx(string strPath, string strImage, params string[] pages)
        {
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(strPath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                string strId = null;
                // The image part is added whenever a picture path is given, but only a document of
                // two or more pages refers to it.
                if (strImage != null)
                {
                    var image = main.AddImagePart(DocumentFormat.OpenXml.Packaging.ImagePartType.Png);
                    using (var fs = File.OpenRead(strImage))
                        image.FeedData(fs);
                    // This relationship id is what the drawing's blip embed attribute points to.
                    strId = main.GetIdOfPart(image);
                }
                var body = new StringBuilder();
                for (int i = 0; i < pages.Length; i++)
                {
                    string strBreak = "<w:br w:type=\"page\"/>";
                    bool bLast = i == pages.Length - 1;
                    // The picture gets a paragraph of its own before the second page's text, so
                    // DocxParagraphs shows it as an empty string.
                    if (i == 1 && strId != null)
                        body.Append("<w:p><w:r><w:drawing><wp:inline><wp:extent cx=\"952500\" cy=\"952500\"/><wp:docPr id=\"1\" name=\"p\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"1\" name=\"p\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"" + strId + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"952500\" cy=\"952500\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r></w:p>");
                    // For three pages the body becomes "Page one", a break-only paragraph, the
                    // picture paragraph, "Page two" with its break at the run's end, then "Page
                    // three" with no break after the last page.
                    if (i % 2 == 1 && !bLast)
                        body.Append("<w:p><w:r><w:t>" + pages[i] + "</w:t>" + strBreak + "</w:r></w:p>");
                    else
                        body.Append("<w:p><w:r><w:t>" + pages[i] + "</w:t></w:r></w:p>");
                    if (i % 2 == 0 && !bLast)
                        body.Append("<w:p><w:r>" + strBreak + "</w:r></w:p>");
                }
                // The w, r, wp, a and pic prefixes used in the body are all declared on the root;
                // the empty sectPr closes the body.
                string strXml = "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><w:body>"
                    + body + "<w:sectPr/></w:body></w:document>";
                // FileMode.Create replaces the part's contents with the hand-written XML, encoded
                // as UTF-8.
                using (var stream = main.GetStream(FileMode.Create))
                {
                    byte[] data = Encoding.UTF8.GetBytes(strXml);
                    stream.Write(data, 0, data.Length);
                }
            }
            return strPath;
        }

        /// <summary>
        /// The body's paragraph texts, with "\f" for a page break.
        /// </summary>
        public static string[] DocxParagraphs(string strPath)
        {
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(strPath, false))
            {
                // Only Text elements contribute their own text, and each Break of any type adds
                // "\f"; taking a run's InnerText as well would count the same text twice. Only
                // direct paragraph children of the body are read.
                return doc.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>()
                    .Select(p => string.Concat(p.Descendants().Select(e => e is DocumentFormat.OpenXml.Wordprocessing.Text ? e.InnerText : e is DocumentFormat.OpenXml.Wordprocessing.Break ? "\f" : "")))
                    .ToArray();
            }
        }

        /// <summary>
        /// Converts a file with LibreOffice into the folder and returns the new file's path.
        /// </summary>
        public static string Soffice(string strPath, string strType, string strDir, string strInFilter = "")
        {
            // strInFilter is inserted into the command line as is, so the caller passes the whole
            // option text.
            var info = new ProcessStartInfo("soffice", "--headless " + strInFilter + " --convert-to \"" + strType + "\" --outdir \"" + strDir + "\" \"" + strPath + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (var process = Process.Start(info))
            {
                // Output is drained before waiting so the child cannot stall on a full pipe; its
                // text is discarded.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            // The path is inferred, not checked: base name plus the part of strType before any
            // colon, e.g. "pdf:writer_pdf_Export" gives name.pdf.
            return Path.Combine(strDir, Path.GetFileNameWithoutExtension(strPath) + "." + strType.Split(':')[0]);
        }

        /// <summary>
        /// An OLE compound file laid out as an encrypted Office file is.
        /// </summary>
        public static string MakeEncrypted(string strPath)
        {
            var fs = new NPOI.POIFS.FileSystem.POIFSFileSystem();
            // Two streams named EncryptionInfo and EncryptedPackage go into an OLE compound file;
            // each holds 64 zero bytes.
            fs.CreateDocument(new MemoryStream(new byte[64]), "EncryptionInfo");
            fs.CreateDocument(new MemoryStream(new byte[64]), "EncryptedPackage");
            using (var stream = File.Create(strPath))
                fs.WriteFileSystem(stream);
            return strPath;
        }
    }
}
