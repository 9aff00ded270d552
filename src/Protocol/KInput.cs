/*
 * Holds the parsed input of a query task: the command, the file list, an optional password and a
 * flag that asks for image-PDF checking.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using System;
using System.Collections.Generic;

namespace Pdfcore.Src.Protocol
{
    /// <summary>
    /// Input of the query commands: "files": [{"path": ...}], password and check_img_pdf.
    /// </summary>
    class KInput
    {
        public KCommandType cmd = KCommandType.none;
        public List<KFilePointer> files = new List<KFilePointer>();
        public string password;
        public int check_img_pdf = 0;

        public static KInput Parse(JObject json)
        {
            try
            {
                KInput input = new KInput();
                // A cmd that is missing or is not a member name throws, which ends in the null
                // return.
                input.cmd = (KCommandType)Enum.Parse(typeof(KCommandType), json.Value<string>("cmd"));
                // A missing "files" key gives a null token, so ToObject throws and Parse returns
                // null rather than an empty list.
                input.files = json["files"].ToObject<List<KFilePointer>>();
                input.password = json.Value<string>("password");
                input.check_img_pdf = json.Value<int>("check_img_pdf");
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
