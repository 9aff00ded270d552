using Newtonsoft.Json.Linq;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Convert
{
    /// <summary>
    /// Routes a conversion command to a fresh work object each call.
    /// </summary>
    internal class KConvertMain : IWork
    {
        protected IApp m_app = null;
        protected IDispatcher m_dispatcher = null;

        public KConvertMain(IApp app, IDispatcher dispatcher)
        {
            m_app = app;
            m_dispatcher = dispatcher;
        }

        public void Process(int nTaskId, KCommandType cmd, JObject json)
        {
            IPdfWork work = KConvertFactory.Create(m_dispatcher, cmd);
            work.Process(nTaskId, json);
        }
    }
}
