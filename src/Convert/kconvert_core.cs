/*
 * Runs one native conversion operation for a task and routes the native library's progress
 * callbacks back to the managed object that started it. ProcessImpl reads page and memory limits
 * from cfgdata\cvtcore.ini beside the assembly, clamps them and adds them to the request JSON. It
 * then registers a CallbackData for the task id in a static locked dictionary and calls
 * fpconvert.PDF.MarioFun with a delegate to the static CsharpCallback. CsharpCallback looks up the
 * task id to reach the KPdfNative instance, which records the latest error text and updates
 * progress. After the native call returns, the recorded error is copied out and the registration
 * removed; success needs both a zero return code and "ret" true in the returned JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace Pdfcore.Src.Convert
{
    class CallbackData
    {
        /// <summary>
        /// Shared by every instance and keyed by task id; each access below locks the dictionary,
        /// so setting, looking up and removing an entry never interleave.
        /// </summary>
        private static Dictionary<int, CallbackData> gdict = new Dictionary<int, CallbackData>();
        public KPdfNative native = null;
        /// <summary>
        /// Overwritten by every progress callback for the task, including with null or empty text,
        /// so only the latest report survives.
        /// </summary>
        public string errinfo = null;

        public CallbackData(KPdfNative native)
        {
            this.native = native;
        }

        public static void SetCallbackData(int taskid, CallbackData data)
        {
            lock (gdict)
            {
                // The indexer replaces an entry already registered under the same task id, where
                // Add would throw.
                gdict[taskid] = data;
            }
        }

        public static void ClearCallbackData(int taskid)
        {
            lock (gdict)
            {
                gdict.Remove(taskid);
            }
        }

        /// <summary>
        /// Returns false and leaves data untouched when the task id is not registered, so callers
        /// start with data set to null.
        /// </summary>
        public static bool GetCallbackData(int taskid, ref CallbackData data)
        {
            lock (gdict)
            {
                if (gdict.ContainsKey(taskid))
                {
                    data = gdict[taskid];
                    return true;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// PDF NATIVE相关子方法。
    /// </summary>
    internal class KPdfNative : KConvertWorkBase
    {
        private int m_opcode = -1;

        public KPdfNative(IDispatcher dispatcher, int opcode) : base(dispatcher)
        {
            m_opcode = opcode;
        }


        /// <summary>
        /// Static entry point handed to native code; wstr must be valid JSON or Parse throws, and
        /// -1 is returned when the task id has no registration, for example after
        /// ClearCallbackData.
        /// </summary>
        public static int CsharpCallback(int code, int subcode, int taskid, [MarshalAs(UnmanagedType.LPWStr)]string wstr, ref IntPtr outstr)
        {
            JObject json = JObject.Parse(wstr);

            CallbackData data = null;
            if (CallbackData.GetCallbackData(taskid, ref data) && data != null)
            {
                return data.native.OnCsharpCallback(code, subcode, taskid, json, ref outstr);
            }

            return -1;
        }

        /// <summary>
        /// Only the progress subcode is handled, returning 0 to continue or -1 once the abort flag
        /// is set; every other subcode also returns -1.
        /// </summary>
        public int OnCsharpCallback(int code, int subcode, int taskid, JObject json, ref IntPtr outstr)
        {
            Pdfcore.Src.Log.KLog.WriteLog("KPdfNative OnCsharpCallback " + subcode + " " + json.ToString());
            if (fpconvert.PDF.SUBCODE_UPDATE_PROGRESS == subcode)
            {
                int progress = json.Value<int>("progress");
                // Stored on the task's CallbackData so that ProcessImpl can report it as strError
                // after the native call returns.
                string error = json.Value<string>("errorinfo");
                int errcode = json.Value<int>("errorcode");
                string errfile = json.Value<string>("errorfile");

                CallbackData data = null;
                if (CallbackData.GetCallbackData(taskid, ref data) && data != null)
                {
                    data.errinfo = error;
                }

                UpdateProgress(progress);

                if (m_bAbort)
                {
                    return -1;
                }

                return 0;
            }

            return -1;
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            UpdateProgress(0);
            CheckAbort();
            
            // 获取PDF配置文件。
            string self_path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string maindir = System.IO.Path.GetDirectoryName(self_path);
            string inipath = System.IO.Path.Combine(maindir, @"cfgdata\cvtcore.ini");
            DriverSubmit.IniFile ini = new DriverSubmit.IniFile(inipath);
            // int.Parse throws if the text read from the ini file is not an integer.
            int nPageCtrl = int.Parse(ini.IniReadValue("cvtcore", "pagectrl", "10"));
            int nMemoCtrl = int.Parse(ini.IniReadValue("cvtcore", "memoctrl", "100"));
            // Page limit is clamped to 1..100 and memory limit to 10..1000; for example a page
            // value of 0 becomes 1 and a memory value of 5000 becomes 1000.
            nPageCtrl = Math.Max(nPageCtrl, 1);
            nPageCtrl = Math.Min(nPageCtrl, 100);
            nMemoCtrl = Math.Max(nMemoCtrl, 10);
            nMemoCtrl = Math.Min(nMemoCtrl, 1000);
            json["remote_pagectrl"] = nPageCtrl;
            json["remote_memoctrl"] = nMemoCtrl;

            Pdfcore.Src.Log.KLog.WriteLog("KPdfNative " + System.Diagnostics.Process.GetCurrentProcess().Id + " " + m_opcode + " " + json.ToString());

            // Registered before MarioFun so that callbacks made during the call find this
            // instance.
            CallbackData data = new CallbackData(this);
            CallbackData.SetCallbackData(nTaskId, data);
            fpconvert.PDF.MarioCallback cb = new fpconvert.PDF.MarioCallback(CsharpCallback);
            string wstr = json.ToString();
            IntPtr outstr = IntPtr.Zero;

            int nRet = fpconvert.PDF.MarioFun(cb, m_opcode, nTaskId, wstr, ref outstr);
            bool bok = false;
            // When set, outstr is a UTF-16 string from the native side, parsed here and then
            // handed back to MarioRelease; when it stays zero, bok stays false and the task fails.
            if (outstr != IntPtr.Zero)
            {
                string return_result = Marshal.PtrToStringUni(outstr);
                JObject json_result = JObject.Parse(return_result);
                fpconvert.PDF.MarioRelease(ref outstr);

                bok = json_result.Value<bool>("ret");
            }

            // Only non-empty error text replaces the empty strError.
            if (CallbackData.GetCallbackData(nTaskId, ref data) && data.errinfo != null && data.errinfo.Length > 0)
            {
                strError = data.errinfo;
            }
            // Removing the entry makes any later callback for this task id return -1 and keeps the
            // dictionary from growing.
            CallbackData.ClearCallbackData(nTaskId);

            CheckAbort();
            UpdateProgress(100);

            // Both checks must pass; for example nRet 0 with "ret" false still reports failure.
            return (nRet == 0) && bok;
        }
    }
}
