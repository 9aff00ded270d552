/*
 * Sorts the files in one folder by whether they could be analysed as PDFs. Each file directly in
 * the folder is passed to KQueryFileInfo.GetDeepInfo. Its full path is appended to output_path on
 * success, or to output_path with other appended otherwise. GetFiles without options does not
 * descend into subfolders.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Query;
using Pdfcore.Src.Query.FileInfo;
using System;
using System.IO;

namespace Pdfcore.Src.Query.ScanImagePdf
{
    class KScanImagePdf : KQueryWorkBase
    {
        public KScanImagePdf(IDispatcher dispatcher) : base(dispatcher)
        {

        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KScanImagePdfInput input = KScanImagePdfInput.Parse(json);

            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            // A missing folder fails the task before either list file is touched.
            if (!Directory.Exists( input.dir_path))
            {
                strError = "file not exist.";
                return false;
            }

            DirectoryInfo folder = new DirectoryInfo(input.dir_path);
            System.IO.FileInfo[] files = folder.GetFiles();
            bool bok = true;

            foreach (System.IO.FileInfo file in files)
            {
                    try
                    {
                        // A null dispatcher is enough here because GetDeepInfo sends nothing. A
                        // new instance per file keeps the flags of each file separate.
                        KQueryFileInfo info = new KQueryFileInfo(null);
                        // True only means the file is a PDF that was analysed without an
                        // exception. The image and unreadable flags the call computes are not
                        // consulted, so text PDFs land in the first list as well.
                        if (info.GetDeepInfo(file.FullName, input.password))
                        {
                            // AppendText creates the list if needed and keeps existing lines, so
                            // paths from repeated runs accumulate.
                            StreamWriter sw = File.AppendText(input.output_path);
                            sw.WriteLine(file.FullName);
                            sw.Flush();
                            sw.Close();
                            sw.Dispose();
                        }
                        else
                        {
                            StreamWriter sw = File.AppendText(input.output_path + "other");
                            sw.WriteLine(file.FullName);
                            sw.Flush();
                            sw.Close();
                            sw.Dispose();
                        }

                    }
                    catch (Exception e)
                    {
                    // A failure for one file is logged and skipped; the loop continues, and the
                    // task reports failure with the last error.
                    Console.WriteLine("write log error");
                    strError = e.Message;
                    bok = false;
                }
            }

            return bok;
        }
    }
}
