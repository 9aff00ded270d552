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
        public List<JObject> m_results = new List<JObject>();
        public List<int> m_progress = new List<int>();

        public bool SendNotify(int nTaskId, object objContent, string strInfo)
        {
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
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public bool SendExit(int nTaskId, string strInfo)
        {
            return true;
        }

        public bool SendCovInfo(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public JObject Final
        {
            get { return m_results.Last(); }
        }

        public void AssertOk()
        {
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
            KCommandType cmd = (KCommandType)Enum.Parse(typeof(KCommandType), json.Value<string>("cmd"));
            KRecordingDispatcher dispatcher = new KRecordingDispatcher();
            KWorkFactory.Create(null, dispatcher, cmd).Process(1, cmd, json);
            return dispatcher;
        }

        /// <summary>
        /// Runs the host stand-in on task files and returns every message cvtcore sent it.
        /// </summary>
        public static List<JObject> RunHost(out int nExitCode, params object[] tasks)
        {
            string strDir = NewDir();
            string strHost = Path.GetFullPath(Path.Combine(BinDir, "../../../../stubs/host.py"));
            StringBuilder args = new StringBuilder("\"" + strHost + "\" --exe \"" + Path.Combine(BinDir, "cvtcore.exe") + "\"");
            for (int i = 0; i < tasks.Length; i++)
            {
                string strTask = Path.Combine(strDir, "task" + i + ".json");
                File.WriteAllText(strTask, JsonConvert.SerializeObject(tasks[i]));
                args.Append(" \"" + strTask + "\"");
            }
            ProcessStartInfo info = new ProcessStartInfo("python3", args.ToString());
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string strOut = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                nExitCode = process.ExitCode;
                List<JObject> messages = new List<JObject>();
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
            return MakePdf(strPath, strPassword, texts, new string[texts.Length]);
        }

        public static string MakePdf(string strPath, string strPassword, string[] texts, string[] images)
        {
            Aspose.Pdf.Text.FontRepository.FindFont("DejaVu Sans", true);
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new Aspose.Pdf.Text.FontRepository();
            PdfDocument doc = new PdfDocument();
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

        public static string[] PdfTexts(string strPath, string strPassword = "")
        {
            using (UglyToad.PdfPig.PdfDocument doc = UglyToad.PdfPig.PdfDocument.Open(strPath, new UglyToad.PdfPig.ParsingOptions { Password = strPassword }))
            {
                return doc.GetPages().Select(p => p.Text).ToArray();
            }
        }
    }
}
