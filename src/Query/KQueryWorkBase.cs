/*
 * Base for the query handlers. Process records the task id and clears the abort flag, then runs
 * ProcessImpl. It always ends by sending one closing KOutput with result 1 or 0. An exception from
 * ProcessImpl becomes result 0 with its message, and any per-file results go out before this
 * closing one.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Convert;
using System;

namespace Pdfcore.Src.Query
{
    abstract class KQueryWorkBase : IPdfWork
    {
        protected IDispatcher m_dispatcher = null;
        protected bool m_bAbort = false;
        protected int m_nTaskId = 0;

        public KQueryWorkBase(IDispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        public void Process(int nTaskId, JObject json)
        {
            bool bRet = false;
            m_nTaskId = nTaskId;
            m_bAbort = false;

            string strError;
            try
            {
                bRet = ProcessImpl(nTaskId, json, out strError);
            }
            catch (Exception e)
            {
                bRet = false;
                strError = e.Message;
            }

            KOutput output = new KOutput();
            output.result = bRet ? 1 : 0;

            m_dispatcher.SendResult(nTaskId,  output, strError);
        }

        protected abstract bool ProcessImpl(int nTaskId, JObject json, out string strError);


        /// <summary>
        /// Throws when the abort flag is set. Called inside ProcessImpl, it ends the task with
        /// result 0 and the text abort task.
        /// </summary>
        protected void CheckAbort()
        {
            if (m_bAbort)
            {
                throw new Exception("abort task.");
            }
        }
    }
}
