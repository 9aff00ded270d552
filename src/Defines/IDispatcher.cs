using Newtonsoft.Json.Linq;

namespace Pdfcore.Src
{
    /// <summary>
    /// Sends a task's messages to the host; KPipeDispatcher and KLogDispatcher implement it.
    /// </summary>
    interface IDispatcher
    {
        bool SendNotify(int nTaskId, object objContent, string strInfo);
        bool SendProgress(int nTaskId, object objContent, string strInfo);
        bool SendResult(int nTaskId, object objContent, string strInfo);
        bool SendExit(int nTaskId, string strInfo);
        bool SendCovInfo(int nTaskId, object objContent, string strInfo);
    }

    interface IPdfWork
    {
        void Process(int nTaskId, JObject json);
    }
}
