/*
 * Lists every command the process knows, in groups: the terminator none, queries, conversions from
 * PDF, conversions to PDF, and edit operations. Tasks name these members as strings, so renaming a
 * member changes the protocol.
 */
namespace Pdfcore.Src.Protocol
{
    /// <summary>
    /// Each name is the "cmd" string of a task.
    /// </summary>
    enum KCommandType
    {
        /// <summary>
        /// The default value of the enum; as a task cmd it ends the pipe loop.
        /// </summary>
        none,

        get_page_count,
        get_files_info,
        get_file_info,
        scan_image_pdf,

        pdf_to_doc,
        pdf_to_docx,
        pdf_to_pptx,
        pdf_to_xls,
        pdf_to_xlsx,
        pdf_to_jpg,
        pdf_to_png,
        pdf_to_bmp,
        pdf_to_tif,
        pdf_to_gif,
        pdf_to_txt,

        doc_to_pdf,
        docx_to_pdf,
        xls_to_pdf,
        xlsx_to_pdf,
        jpg_to_pdf,
        png_to_pdf,
        bmp_to_pdf,
        ppt_to_pdf,
        pptx_to_pdf,
        txt_to_pdf,
        tif_to_pdf,

        pdf_pickup_pages,
        pdf_delete_pages,
        pdf_encrypt,
        pdf_decrypt,
        pdf_add_watermark,
        pdf_watermark_preview,
        pdf_compress,
        pdf_merge,
        pdf_split,
        pdf_extract_images,
        ppt_extract_pages,
        ppt_merge,
        word_extract_pages,
        word_merge,
        excel_extract_pages,
        compress_word,
        compress_ppt,
        compress_excel,
    }
}
