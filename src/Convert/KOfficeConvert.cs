/*
 * Converts between PDF and the Word, Excel, PowerPoint and text formats through the Aspose
 * libraries. ProcessImpl parses the JSON into a KConvertInput, reports progress 0 and checks that
 * the source exists. It then picks a library by input.cmd: PDF sources are opened with the
 * password and saved in the format taken from m_pdfFormats, while Word, Excel and PowerPoint
 * sources are opened without one. Bad input, a missing file or an unhandled command returns false
 * with strError set.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Convert;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Pdfcore.Src.Convert
{
    /// <summary>
    /// Converts PDF to and from the office formats and text.
    /// </summary>
    internal class KOfficeConvert : KConvertWorkBase
    {
        /// <summary>
        /// Maps each PDF-to-office command to its Aspose.Pdf save format; the switch indexes it
        /// only for these five commands, so a new entry needs a matching case there.
        /// </summary>
        private static Dictionary<KCommandType, Aspose.Pdf.SaveFormat> m_pdfFormats = new Dictionary<KCommandType, Aspose.Pdf.SaveFormat>
        {
            { KCommandType.pdf_to_doc, Aspose.Pdf.SaveFormat.Doc },
            { KCommandType.pdf_to_docx, Aspose.Pdf.SaveFormat.DocX },
            { KCommandType.pdf_to_pptx, Aspose.Pdf.SaveFormat.Pptx },
            { KCommandType.pdf_to_xls, Aspose.Pdf.SaveFormat.Excel },
            { KCommandType.pdf_to_xlsx, Aspose.Pdf.SaveFormat.Xlsx },
        };

        public KOfficeConvert(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KConvertInput input = KConvertInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0);
            CheckAbort();
            if (!File.Exists(input.source_path))
            {
                strError = "file not exist.";
                return false;
            }

            // Switches on the parsed input's own cmd, which comes from the same "cmd" key as the
            // factory's argument.
            switch (input.cmd)
            {
                case KCommandType.pdf_to_doc:
                case KCommandType.pdf_to_docx:
                case KCommandType.pdf_to_pptx:
                case KCommandType.pdf_to_xls:
                case KCommandType.pdf_to_xlsx:
                    // The whole conversion is one call, so progress jumps from 0 to 100 with no
                    // abort check in between.
                    new Aspose.Pdf.Document(input.source_path, input.password).Save(input.target_path, m_pdfFormats[input.cmd]);
                    break;
                case KCommandType.pdf_to_txt:
                    SavePdfText(input);
                    break;
                case KCommandType.doc_to_pdf:
                case KCommandType.docx_to_pdf:
                // Plain text is loaded by Aspose.Words in the same way as a Word document.
                case KCommandType.txt_to_pdf:
                    new Aspose.Words.Document(input.source_path).Save(input.target_path, Aspose.Words.SaveFormat.Pdf);
                    break;
                case KCommandType.xls_to_pdf:
                case KCommandType.xlsx_to_pdf:
                    new Aspose.Cells.Workbook(input.source_path).Save(input.target_path, Aspose.Cells.SaveFormat.Pdf);
                    break;
                case KCommandType.ppt_to_pdf:
                case KCommandType.pptx_to_pdf:
                    new Aspose.Slides.Presentation(input.source_path).Save(input.target_path, Aspose.Slides.Export.SaveFormat.Pdf);
                    break;
                default:
                    strError = "no impliment.";
                    return false;
            }

            UpdateProgress(100);
            return true;
        }

        /// <summary>
        /// Writes the text of every page, in page order.
        /// </summary>
        protected void SavePdfText(KConvertInput input)
        {
            Aspose.Pdf.Document doc = new Aspose.Pdf.Document(input.source_path, input.password);
            StringBuilder sb = new StringBuilder();
            // Aspose.Pdf pages are 1-based, so i runs from 1 to Count.
            for (int i = 1; i <= doc.Pages.Count; i++)
            {
                Aspose.Pdf.Text.TextAbsorber absorber = new Aspose.Pdf.Text.TextAbsorber();
                doc.Pages[i].Accept(absorber);
                // Each page's text is followed by a line break, which separates the pages in the
                // output.
                sb.AppendLine(absorber.Text);
                // Pages take progress up to 90 percent: page 3 of 10 reports 3 * 90 / 10 = 27.
                UpdateProgress(i * 90 / doc.Pages.Count);
                CheckAbort();
            }
            File.WriteAllText(input.target_path, sb.ToString(), Encoding.UTF8);
        }
    }
}
