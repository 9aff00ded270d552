using Pdfcore.Src.Protocol.Convert;
using Pdfcore.Src.Query;

namespace Pdfcore.Src.Operate
{
    /// <summary>
    /// Base for operate jobs: one final result as for queries, and progress on the way.
    /// </summary>
    abstract class KOperateWorkBase : KQueryWorkBase
    {
        public KOperateWorkBase(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected void UpdateProgress(int nProgress)
        {
            UpdateProgress(nProgress, "");
        }

        protected void UpdateProgress(int nProgress, string strInfo)
        {
            KOutputProgress output = new KOutputProgress();
            output.progress = nProgress;
            m_dispatcher.SendProgress(m_nTaskId, output, strInfo);
        }
    }
}
