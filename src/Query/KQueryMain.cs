/*
 * Runs a query command. Each call builds a fresh query through KQueryFactory and hands it the task
 * id and the request JSON, so state such as the task id and the flags is never shared between
 * calls.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Query
{
    internal class KQueryMain : IWork
    {
        protected IApp m_app = null;
        protected IDispatcher m_dispatcher = null;

        public KQueryMain(IApp app, IDispatcher dispatcher)
        {
            m_app = app;
            m_dispatcher = dispatcher;
        }

        public void Process(int nTaskId, KCommandType cmd, JObject json)
        {
            IPdfWork query = KQueryFactory.Create(m_dispatcher, cmd);
            query.Process(nTaskId, json);
        }
    }
}
