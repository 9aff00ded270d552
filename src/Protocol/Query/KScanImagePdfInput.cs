/*
 * Reads a scan_image_pdf request: the command, the folder to scan, the path of the output list and
 * a password. Any exception while parsing is logged and becomes a null return, which KScanImagePdf
 * reports as a parameter error.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using System;
using System.Collections.Generic;

namespace Pdfcore.Src.Protocol.Query
{
    class KScanImagePdfInput
    {
        public KCommandType cmd = KCommandType.none;
        public List<KFilePointer> files = new List<KFilePointer>();
        public string dir_path = "";
        public string output_path = "";
        public string password;

        public static KScanImagePdfInput Parse(JObject json)
        {
            try
            {
                KScanImagePdfInput input = new KScanImagePdfInput();

                // Enum.Parse is case-sensitive here and throws on a missing or unknown cmd, which
                // ends in the null return.
                input.cmd = (KCommandType)Enum.Parse(typeof(KCommandType), json.Value<string>("cmd"));
                input.dir_path = json.Value<string>("dir_path");
                input.output_path = json.Value<string>("output_path");
                // A missing key gives null rather than an error. Parse leaves files empty.
                input.password = json.Value<string>("password");

                return input;
            }
            catch (Exception e)
            {
                KLog.WriteLog(e.ToString());
            }

            return null;
        }
    }
}
