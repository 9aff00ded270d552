using Pdfcore.Src.Log;
using System;
using System.IO;

namespace Pdfcore.Src.App
{
    class KUtils
    {
        /// <summary>
        /// True when the file exists and can be opened for writing by this process alone.
        /// </summary>
        public static bool IsFileWritable(string strPath)
        {
            try
            {
                using (FileStream fs = File.Open(strPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the file into the temp folder and returns the copy's path, or "" on failure.
        /// </summary>
        public static string CopyToTempFolder(string strPath)
        {
            try
            {
                string strTempPath = Path.Combine(Path.GetTempPath(), GetTimeStamp() + "_" + Path.GetFileName(strPath));
                File.Copy(strPath, strTempPath, true);
                return strTempPath;
            }
            catch (Exception e)
            {
                KLog.WriteLog("CopyToTempFolder fail, path:" + strPath + " error:" + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, e.g. "1765670400000".
        /// </summary>
        public static string GetTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
        }
    }
}
