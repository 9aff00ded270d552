using Pdfcore.Src.Protocol.Operate;

namespace Pdfcore.Src.Protocol.Convert
{
    /// <summary>
    /// Input of the office conversions.
    /// </summary>
    class KConvertInput : KOperateInput<KConvertInput>
    {
        public string source_path;
        public string target_path;
        public string password;
    }
}
