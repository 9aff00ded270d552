/*
 * Implements IDispatcher by writing each outgoing message to the log as JSON instead of sending it
 * anywhere; progress, result and conversion-info messages reuse the notify path, and every method
 * returns true.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Pdfcore.Src.Log;

namespace Pdfcore.Src.Dispatch
{
    internal class KLogDispatcher : IDispatcher
    {
        public KLogDispatcher()
        {
        }

        /// <summary>
        /// objContent is converted to a JObject, and Add throws if it already has a "task_id" or
        /// "cmd" property; strInfo must not be null, and an empty string leaves out the "error"
        /// key.
        /// </summary>
        public bool SendNotify(int nTaskId, object objContent, string strInfo)
        {
            JObject jContent = JObject.FromObject(objContent);
            jContent.Add("task_id", nTaskId);
            jContent.Add("cmd", "notify");
            if (strInfo.Length > 0)
                jContent.Add("error", strInfo);
            string strContent = jContent.ToString();
            Pdfcore.Src.Log.KLog.WriteLog("SendNotify:");
            Pdfcore.Src.Log.KLog.WriteLog(strContent);

            return true;
        }

        public bool SendProgress(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public bool SendResult(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        /// <summary>
        /// Unlike notify messages, the exit message carries "error" even when strInfo is empty.
        /// </summary>
        public bool SendExit(int nTaskId, string strInfo)
        {
            JObject jContent = new JObject();
            jContent.Add("task_id", nTaskId);
            jContent.Add("error", strInfo);
            jContent.Add("cmd", "exit");
            string strContent = jContent.ToString();
            Pdfcore.Src.Log.KLog.WriteLog("SendExit:");
            Pdfcore.Src.Log.KLog.WriteLog(strContent);
            return true;
        }

        public bool SendCovInfo(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }
    }
}
