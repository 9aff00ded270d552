/*
 * Drives the whole process: Run checks the arguments, activates licenses, then picks pipe mode or
 * task-file mode. In pipe mode RunPipe asks the host for one task at a time with "get_task" and
 * stops on an empty reply, unreadable JSON or a cmd of "none". Task-file mode parses one file and
 * reports through a KLogDispatcher. Both modes pass each task to RunTask, which turns "cmd" into a
 * KCommandType and hands the JSON to the KWorkFactory handler or to KQueryNotImpl, and both send
 * one exit message after the last task.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Dispatch;
using Pdfcore.Src.Factory;
using Pdfcore.Src.License;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Query.NotImpl;
using System;
using System.IO;

namespace Pdfcore.App
{
    /// <summary>
    /// The start: "cvtcore.exe pipe-name core-id" runs the host's tasks until it has none left;
    /// "cvtcore.exe task.json" runs the one task in that file and logs its messages.
    /// </summary>
    class KApp : IApp
    {
        /// <summary>
        /// Returns 0 when the tasks ran, 1 for wrong arguments, a failed connection or an
        /// unreadable task.
        /// </summary>
        public int Run(string[] args)
        {
            // One argument is a task file and two are a pipe name and a core id; any other count
            // returns 1 before licensing.
            if (args.Length != 1 && args.Length != 2)
            {
                KLog.WriteLog("wrong arguments.");
                return 1;
            }

            // Runs before either mode and never ends the run, since every failure inside it is
            // logged and swallowed.
            ActiveLicense();

            if (args.Length == 1)
            {
                return RunTaskFile(args[0]);
            }

            int nCoreId;
            // A non-numeric id such as "x" returns 1 before the pipe is opened.
            if (!int.TryParse(args[1], out nCoreId))
            {
                KLog.WriteLog("wrong core id:" + args[1]);
                return 1;
            }

            return RunPipe(args[0], nCoreId);
        }

        protected void ActiveLicense()
        {
            // Without a license the libraries still run, unlicensed.
            KLicenseHost host = new KLicenseHost();
            try
            {
                if (host.Initialize())
                {
                    host.ActiveAll();
                }
                else
                {
                    KLog.WriteLog("license not loaded.");
                }
            }
            catch (Exception e)
            {
                KLog.WriteLog("ActiveLicense fail, error:" + e.Message);
            }
        }

        protected int RunPipe(string strPipeName, int nCoreId)
        {
            KPipeDispatcher dispatcher = new KPipeDispatcher();
            if (!dispatcher.Initialize(strPipeName))
            {
                return 1;
            }
            dispatcher.SetCoreID(nCoreId);

            int nRet = 0;
            int nTaskId = 0;
            while (true)
            {
                // Asks the host for the next task; a reply of only whitespace means there are no
                // more.
                string strTask = dispatcher.Request(0, "get_task");
                if (strTask.Trim().Length == 0)
                {
                    break;
                }

                JObject json = null;
                try
                {
                    json = JObject.Parse(strTask);
                }
                catch (Exception e)
                {
                    // A bad task ends the whole loop, not just this task; the exit message is
                    // still sent, and Run returns 1.
                    KLog.WriteLog("unreadable task:" + strTask + " error:" + e.Message);
                    nRet = 1;
                    break;
                }

                if (json.Value<string>("cmd") == KCommandType.none.ToString())
                {
                    break;
                }

                // Declared outside the loop so that SendExit carries the last task's id, or 0 when
                // no task ran.
                nTaskId = json.Value<int>("task_id");
                RunTask(dispatcher, nTaskId, json);
            }

            dispatcher.SendExit(nTaskId, "");
            dispatcher.Uninitialize();
            return nRet;
        }

        protected int RunTaskFile(string strTaskFile)
        {
            JObject json = null;
            try
            {
                json = JObject.Parse(File.ReadAllText(strTaskFile));
            }
            catch (Exception e)
            {
                KLog.WriteLog("unreadable task file:" + strTaskFile + " error:" + e.Message);
                return 1;
            }

            KLogDispatcher dispatcher = new KLogDispatcher();
            int nTaskId = json.Value<int>("task_id");
            RunTask(dispatcher, nTaskId, json);
            dispatcher.SendExit(nTaskId, "");
            // Returns 0 whatever result the task reports; only an unreadable file gives 1.
            return 0;
        }

        protected void RunTask(IDispatcher dispatcher, int nTaskId, JObject json)
        {
            // The static field is shared by the whole process and is overwritten by each task in
            // turn.
            KLog.m_nTaskID = nTaskId;
            KLog.WriteLog("task:" + json.ToString());

            KCommandType cmd = KCommandType.none;
            IWork work = null;
            // An unknown or missing cmd string leaves work null; a numeric string such as "5"
            // parses to the member with that value.
            if (Enum.TryParse(json.Value<string>("cmd"), out cmd))
            {
                work = KWorkFactory.Create(this, dispatcher, cmd);
            }

            if (work == null)
            {
                // A command that nothing routes gets a failed result.
                new KQueryNotImpl(dispatcher).Process(nTaskId, json);
                return;
            }

            work.Process(nTaskId, cmd, json);
        }
    }
}
