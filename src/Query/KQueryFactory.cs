/*
 * Picks the concrete query for a command that KWorkFactory has routed to KQueryMain. Unlike
 * KWorkFactory it never returns null: any other command gets KQueryNotImpl, which fails the task
 * with a message.
 */
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Query.NotImpl;
using Pdfcore.Src.Query.Page;
using Pdfcore.Src.Query.ScanImagePdf;
using Pdfcore.Src.Query.FileInfo;

namespace Pdfcore.Src.Query
{
    class KQueryFactory
    {
        public static IPdfWork Create(IDispatcher dispatcher, KCommandType cmd)
        {
            IPdfWork work = null;

            switch (cmd)
            {
                case KCommandType.get_page_count:
                    work = new KQueryPage(dispatcher);
                    break;
                // The multi-file and single-file info commands share one handler, which loops over
                // however many files the request lists.
                case KCommandType.get_files_info:
                case KCommandType.get_file_info:
                    work = new KQueryFileInfo(dispatcher);
                    break;
                case KCommandType.scan_image_pdf:
                    work = new KScanImagePdf(dispatcher);
                    break;
                default:
                    work = new KQueryNotImpl(dispatcher);
                    break;
            }

            return work;
        }
    }
}
