/*
 * Per-file result of a file-info query. In the int fields -1 means not determined, 1 means yes and
 * 0 means no, and is_pwd_correct starts at 1.
 */
using Pdfcore.Src.Log;

namespace Pdfcore.Src.Protocol.Query
{
    class KOutputFileInfo
    {
        public string path;
        public int page_count = -1;
        public int is_encrypted = -1;
        public int is_pwd_correct = 1;
        public int is_image_pdf = -1;
        public int is_unreadable_pdf = -1;
        public int pdf_canto_cad = -1;
    }
}
