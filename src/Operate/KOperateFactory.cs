/*
 * Maps each operate command to a new handler object: PDF page, security, watermark, compress,
 * merge, split and image jobs, plus the extract, merge and compress jobs for PowerPoint, Word and
 * Excel. Every case creates an object, so the method never returns null.
 */
using Pdfcore.Src.Operate.Excel;
using Pdfcore.Src.Operate.Pdf;
using Pdfcore.Src.Operate.PPT;
using Pdfcore.Src.Operate.Word;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Query.NotImpl;

namespace Pdfcore.Src.Operate
{
    class KOperateFactory
    {
        public static IPdfWork Create(IDispatcher dispatcher, KCommandType cmd)
        {
            IPdfWork work = null;

            switch (cmd)
            {
                // pdf_pickup_pages is the PDF counterpart of the *_extract_pages commands below.
                case KCommandType.pdf_pickup_pages:
                    work = new Pdf.KExtractPage(dispatcher);
                    break;
                case KCommandType.pdf_delete_pages:
                    work = new KDeletePage(dispatcher);
                    break;
                case KCommandType.pdf_encrypt:
                    work = new KEncrypt(dispatcher);
                    break;
                case KCommandType.pdf_decrypt:
                    work = new KDecrypt(dispatcher);
                    break;
                // The preview stamps like the watermark and saves a picture of the first page.
                case KCommandType.pdf_add_watermark:
                case KCommandType.pdf_watermark_preview:
                    work = new KAddWaterMark(dispatcher);
                    break;
                case KCommandType.pdf_compress:
                    work = new KCompress(dispatcher);
                    break;
                case KCommandType.pdf_merge:
                    work = new KMerge(dispatcher);
                    break;
                case KCommandType.pdf_split:
                    work = new KSplit(dispatcher);
                    break;
                case KCommandType.pdf_extract_images:
                    work = new KExtractImage(dispatcher);
                    break;
                // Several classes are named KExtractPage, so each extractor is qualified by its
                // namespace; the using directives alone would leave the name ambiguous.
                case KCommandType.ppt_extract_pages:
                    work = new PPT.KExtractPage(dispatcher);
                    break;
                case KCommandType.ppt_merge:
                    work = new KPptMerge(dispatcher);
                    break;
                case KCommandType.compress_ppt:
                    work = new KCompressPpt(dispatcher);
                    break;
                case KCommandType.excel_extract_pages:
                    work = new Excel.KExtractPage(dispatcher);
                    break;
                case KCommandType.compress_excel:
                    work = new KCompressExcel(dispatcher);
                    break;
                case KCommandType.word_extract_pages:
                    work = new Word.KExtractPage(dispatcher);
                    break;
                case KCommandType.word_merge:
                    work = new KWordMerge(dispatcher);
                    break;
                case KCommandType.compress_word:
                    work = new KCompressWord(dispatcher);
                    break;
                // Unknown commands end here rather than as null, so a caller can call Process on
                // the result without checking it.
                default:
                    work = new KQueryNotImpl(dispatcher);
                    break;
            }

            return work;
        }
    }
}
