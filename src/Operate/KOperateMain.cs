using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Operate
{
    /// <summary>
    /// Routes an operate command to a fresh work object each call.
    /// </summary>
    internal class KOperateMain : IWork
    {
        protected IApp m_app = null;
        protected IDispatcher m_dispatcher = null;

        public KOperateMain(IApp app, IDispatcher dispatcher)
        {
            m_app = app;
            m_dispatcher = dispatcher;
        }

        public void Process(int nTaskId, KCommandType cmd, JObject json)
        {
            IPdfWork work = KOperateFactory.Create(m_dispatcher, cmd);
            work.Process(nTaskId, json);
        }
    }
}
