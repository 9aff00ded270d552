using Pdfcore.Src.Operate;

namespace Pdfcore.Src.Convert
{
    /// <summary>
    /// Base for conversion jobs; they report like the operate jobs.
    /// </summary>
    abstract class KConvertWorkBase : KOperateWorkBase
    {
        public KConvertWorkBase(IDispatcher dispatcher) : base(dispatcher)
        {
        }
    }
}
