/*
 * Copies the requested PDF pages, chosen by 1-based number and in the listed order, into a new
 * document and saves it to the target path. Both documents are disposed on exit. A page number
 * outside the source throws to the caller rather than being skipped. Copying fills progress up to
 * 80, and the save step sets 100.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using Aspose.Pdf;


namespace Pdfcore.Src.Operate.Pdf
{
    internal class KExtractPage : KOperateWorkBase
    {
        public KExtractPage(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KPdfExtractPageInput extract_input = KPdfExtractPageInput.Parse(json);
            if (extract_input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0);
            CheckAbort();

            bool bok = false;
            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(extract_input.source_path, extract_input.password))
            using (Aspose.Pdf.Document extract_doc = new Aspose.Pdf.Document())
            {
                for (int i = 0; i < extract_input.pages.Count; i++)
                {
                    int pageno = extract_input.pages[i];
                    Aspose.Pdf.Page page = doc.Pages[pageno];
                    // Pages are added in the order listed, and a number listed twice is added
                    // twice.
                    extract_doc.Pages.Add(page);

                    bok = true;

                    // For example, 4 pages give 20, 40, 60 and 80.
                    int nPercent = (int)(((i + 1) * 80.0f) / extract_input.pages.Count);
                    UpdateProgress(nPercent);
                    CheckAbort();
                }

                // An empty page list leaves bok false, so nothing is saved.
                if (bok)
                {
                    extract_doc.Save(extract_input.target_path);
                    UpdateProgress(100);
                }
            }

            return bok;
        }
    }
}
