/*
 * Appends timestamped lines to a per-task log file beside the assembly, but only when a file named
 * cvtcore.log exists there; that file acts as the switch and is never written. The per-task file
 * name uses the static m_nTaskID, so messages go to cvtcore_0.log until it is set.
 */
using System;
using System.IO;

namespace Pdfcore.Src.Log
{
    internal class KLog
    {
        /// <summary>
        /// Chooses the log file name, for example task 7 writes to cvtcore_7.log.
        /// </summary>
        public static int m_nTaskID = 0;

        /// <summary>
        /// 日志文件对象
        /// </summary>
        public static StreamWriter m_swLogStream;

        public KLog()
        {

        }

        protected static string GetLogPathByTaskID()
        {
            string self_path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string maindir = System.IO.Path.GetDirectoryName(self_path);
            string logpath = Path.Combine(maindir, "cvtcore_" + m_nTaskID + ".log");
            return logpath;
        }

        protected static string GetLogPath()
        {
            string self_path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string maindir = System.IO.Path.GetDirectoryName(self_path);
            string logpath = Path.Combine(maindir, "cvtcore.log");
            return logpath;
        }

        /// <summary>
        /// 保存日志到txt文件
        /// </summary>
        public static void WriteLog(string msg)
        {
            // Every exception is swallowed, so logging never throws into the caller.
            try
            {
                if (File.Exists(GetLogPath()))
                {
                    string path = GetLogPathByTaskID();
                    // The file is opened, written, flushed and closed on each call, so no handle
                    // stays open between calls; m_swLogStream only ever holds the last, closed
                    // writer.
                    m_swLogStream = File.AppendText(path);
                    m_swLogStream.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss  "));
                    m_swLogStream.WriteLine(msg);
                    m_swLogStream.Flush();
                    m_swLogStream.Close();
                    m_swLogStream.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
