/*
 * Sends task messages as JSON to a server through a client connection from pipeipc.dll. Initialize
 * must run first to obtain the client id. Each message carries cmd, task_id and core_id, the last
 * set by SetCoreID and 0 until then. Messages go through Post, which calls CltComunicate and reads
 * the reply as a zero-terminated UTF-8 string. SendNotify and SendExit count a reply whose
 * "result" is 1 as success, and progress, result and conversion-info messages reuse SendNotify;
 * Uninitialize disconnects and resets the client id.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Pdfcore.Src.Log;

namespace Pdfcore.Src.Dispatch
{
    internal class KPipeDispatcher : IDispatcher
    {
        [DllImport("pipeipc.dll", EntryPoint = "CltConnectServer", CallingConvention = CallingConvention.StdCall)]
        public static extern int CltConnectServer(StringBuilder strName);

        [DllImport("pipeipc.dll", EntryPoint = "CltDisConnect", CallingConvention = CallingConvention.StdCall)]
        public static extern void CltDisConnect(int nClientID);

        [DllImport("pipeipc.dll", EntryPoint = "CltComunicate", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CltComunicate(int nClientID, StringBuilder strName);

        /// <summary>
        /// Sent as core_id in every message; stays 0 until SetCoreID is called.
        /// </summary>
        protected int m_nCoreId = 0;
        /// <summary>
        /// Zero means no connection; Initialize reports failure when CltConnectServer returns 0.
        /// </summary>
        protected int m_nClientId = 0;

        public KPipeDispatcher()
        {
        }

        public bool Initialize(string strServerName)
        {
            StringBuilder strBuilder = new StringBuilder(strServerName);
            m_nClientId = CltConnectServer(strBuilder);
            Pdfcore.Src.Log.KLog.WriteLog("CltConnectServer return:" + m_nClientId);
            return m_nClientId != 0;
        }

        public bool Uninitialize()
        {
            CltDisConnect(m_nClientId);
            m_nClientId = 0;
            return true;
        }

        /// <summary>
        /// Returns the reply text unparsed, leaving its interpretation to the caller.
        /// </summary>
        public string Request(int nTaskId, string strCmd)
        {
            JObject jobject = new JObject();
            jobject.Add("core_id", m_nCoreId);
            jobject.Add("task_id", nTaskId);
            jobject.Add("cmd", strCmd);
            string strContent = jobject.ToString();
            string strResp = Post(strContent);
            return strResp;
        }

        public bool SendNotify(int nTaskId, object objContent, string strInfo)
        {
            bool bok = false;
            // Add throws if objContent already has a "cmd", "task_id" or "core_id" property;
            // strInfo must not be null, and empty text leaves out "error".
            JObject jContent = JObject.FromObject(objContent);
            jContent.Add("cmd", "notify");
            jContent.Add("task_id", nTaskId);
            jContent.Add("core_id", m_nCoreId);
            if (strInfo.Length > 0)
                jContent.Add("error", strInfo);
            string strContent = jContent.ToString();
            string strResp = Post(strContent);
            // An empty reply returns false without parsing; a non-empty reply must be a JSON
            // object or Parse throws.
            if (strResp.Length > 0)
            {
                JObject result = JObject.Parse(strResp);
                int nret = result.Value<int>("result");
                string strRetInfo = result.Value<string>("info");
                // Any "result" other than 1 is logged with the reply's "info" text and reported as
                // failure.
                if (nret == 1)
                {
                    bok = true;
                }
                else
                {
                    Pdfcore.Src.Log.KLog.WriteLog("SendNotify fail, info:" + strRetInfo);
                }
            }

            return bok;
        }

        public bool SendProgress(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public bool SendResult(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        public bool SendExit(int nTaskId, string strInfo)
        {
            bool bok = false;
            JObject jContent = new JObject();
            jContent.Add("cmd", "exit");
            jContent.Add("task_id", nTaskId);
            jContent.Add("error", strInfo);
            jContent.Add("core_id", m_nCoreId);
            string strContent = jContent.ToString();
            string strResp = Post(strContent);
            // Same reply handling as SendNotify: empty means false, and "result" 1 means success.
            if (strResp.Length > 0)
            {
                JObject result = JObject.Parse(strResp);
                int nret = result.Value<int>("result");
                string strRetInfo = result.Value<string>("info");
                if (nret == 1)
                {
                    bok = true;
                }
                else
                {
                    Pdfcore.Src.Log.KLog.WriteLog("SendNotify fail, info:" + strRetInfo);
                }
            }

            return bok;
        }

        public bool SendCovInfo(int nTaskId, object objContent, string strInfo)
        {
            return SendNotify(nTaskId, objContent, strInfo);
        }

        // 向c侧发送请求
        protected string Post(string strRawParam)
        {
            // The request text is passed to the native call through a StringBuilder buffer.
            StringBuilder sbValue = new StringBuilder(strRawParam);

            bool log = true;
            // Any request whose text contains "get_task" is logged neither when sent nor when its
            // reply arrives.
            if (strRawParam.IndexOf("get_task") != -1)
                log = false;
            if (log)
                Pdfcore.Src.Log.KLog.WriteLog("send json:" + strRawParam);
            IntPtr pRetStr = CltComunicate(m_nClientId, sbValue);
            string jsonString = "";
            int nLen = 0;
            // The reply length is found by scanning bytes up to the first zero, then exactly that
            // many bytes are copied and decoded as UTF-8; for example, 12 bytes followed by a zero
            // give nLen 12.
            while (System.Runtime.InteropServices.Marshal.ReadByte(pRetStr, nLen) != 0)
                nLen++;
            byte[] bRecString = new byte[nLen];
            Marshal.Copy(pRetStr, bRecString, 0, bRecString.Length);
            jsonString = Encoding.UTF8.GetString(bRecString);
            if (log)
                Pdfcore.Src.Log.KLog.WriteLog("receive json:" + jsonString);

            return jsonString;
        }

        public void SetCoreID(int nCoreID)
        {
            m_nCoreId = nCoreID;
        }
    }
}
