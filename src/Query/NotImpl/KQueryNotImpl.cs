/*
 * Fallback for unsupported query commands. ProcessImpl fails with a fixed message every time, so
 * the base class sends result 0 with that text.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Query.NotImpl
{
    class KQueryNotImpl : KQueryWorkBase
    {
        public KQueryNotImpl(IDispatcher dispatcher) : base(dispatcher)
        {

        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "no impliment.";
            return false;
        }
    }
}
