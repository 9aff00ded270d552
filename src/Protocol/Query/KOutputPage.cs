/*
 * Per-file page-count result. result stays -1 until KQueryPage sets it to 1 on success or 0 on
 * failure.
 */
namespace Pdfcore.Src.Protocol.Query
{
    class KOutputPage
    {
        public string path = "";
        public int page_count = -1;
        public int result = -1;
    }
}
