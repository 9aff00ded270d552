/*
 * Maps a command to one of three work families: queries go to KQueryMain, format conversions in
 * either direction go to KConvertMain, and edits such as page picking, encryption, watermarking,
 * compression, merging and splitting go to KOperateMain. Each call builds a new object around the
 * given app and dispatcher. The chosen object receives the same command later, and KQueryMain, for
 * one, dispatches on it again.
 */
using Pdfcore.Src.Convert;
using Pdfcore.Src.Defines;
using Pdfcore.Src.Operate;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Query;

namespace Pdfcore.Src.Factory
{
    class KWorkFactory
    {
        public static IWork Create(IApp app, IDispatcher dispatcher, KCommandType cmd)
        {
            IWork work = null;

            switch (cmd)
            {
                // These four have to stay in step with KQueryFactory, which picks the concrete
                // query per command. A query command listed here but not there ends in
                // KQueryNotImpl.
                case KCommandType.get_page_count:
                case KCommandType.get_files_info:
                case KCommandType.get_file_info:
                case KCommandType.scan_image_pdf:
                    work = new KQueryMain(app, dispatcher);
                    break;
                // Conversions out of PDF and, below, conversions into PDF share one handler. A new
                // format needs a case here, or Create returns null for it.
                case KCommandType.pdf_to_doc:
                case KCommandType.pdf_to_docx:
                case KCommandType.pdf_to_pptx:
                case KCommandType.pdf_to_xls:
                case KCommandType.pdf_to_xlsx:
                case KCommandType.pdf_to_jpg:
                case KCommandType.pdf_to_png:
                case KCommandType.pdf_to_bmp:
                case KCommandType.pdf_to_tif:
                case KCommandType.pdf_to_gif:
                case KCommandType.pdf_to_txt:

                case KCommandType.doc_to_pdf:
                case KCommandType.docx_to_pdf:
                case KCommandType.xls_to_pdf:
                case KCommandType.xlsx_to_pdf:
                case KCommandType.jpg_to_pdf:
                case KCommandType.png_to_pdf:
                case KCommandType.bmp_to_pdf:
                case KCommandType.ppt_to_pdf:
                case KCommandType.pptx_to_pdf:
                case KCommandType.txt_to_pdf:
                case KCommandType.tif_to_pdf:
                    work = new KConvertMain(app, dispatcher);
                    break;

                // Edits of existing PDF and Office files go to the operation handler. This
                // includes the watermark preview, even though it sounds like a query.
                case KCommandType.pdf_pickup_pages:
                case KCommandType.pdf_delete_pages:
                case KCommandType.pdf_encrypt:
                case KCommandType.pdf_decrypt:
                case KCommandType.pdf_add_watermark:
                case KCommandType.pdf_watermark_preview:
                case KCommandType.pdf_compress:
                case KCommandType.pdf_merge:
                case KCommandType.pdf_split:
                case KCommandType.pdf_extract_images:
                case KCommandType.ppt_extract_pages:
                case KCommandType.ppt_merge:
                case KCommandType.word_extract_pages:
                case KCommandType.word_merge:
                case KCommandType.excel_extract_pages:
                case KCommandType.compress_word:
                case KCommandType.compress_ppt:
                case KCommandType.compress_excel:
                    work = new KOperateMain(app, dispatcher);
                    break;
            }

            // Any command not listed, KCommandType.none included, leaves work null, so callers
            // have to check for null before using the result.
            return work;
        }
    }
}
