/*
 * Writes each requested page of a PDF to its own file named page<number>.pdf in a target
 * directory. Each page is handled on its own, so a failure records its error and the loop
 * continues, and the result is true if any page was written. A page listed twice writes the same
 * file twice, and the second write replaces the first.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;

namespace Pdfcore.Src.Operate.Pdf
{
    internal class KSplit : KOperateWorkBase
    {
        public KSplit(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KPdfSplitInput split_input = KPdfSplitInput.Parse(json);
            if (split_input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0);
            CheckAbort();

            bool bok = false;
            // Opened outside the per-page try, so a bad path or password throws to the caller.
            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(split_input.source_path, split_input.password))
            {
                for (int i = 0; i < split_input.pages.Count; i++)
                {
                    int pageno = split_input.pages[i];
                    try
                    {
                        string filename = string.Format("page{0:G}.pdf", pageno);
                        string target_path = System.IO.Path.Combine(split_input.target_dir, filename);
                        Aspose.Pdf.Page page = doc.Pages[pageno];
                        using (Aspose.Pdf.Document split_doc = new Aspose.Pdf.Document())
                        {
                            split_doc.Pages.Add(page);
                            split_doc.Save(target_path);
                        }

                        bok = true;
                    }
                    catch (System.Exception ex)
                    {
                        // Only the last failure's message is kept, even when other pages
                        // succeeded.
                        strError = ex.Message;
                    }

                    // The int cast truncates; for example 3 pages give 33, 66 and 100.
                    int nPercent = (int)(((i + 1) * 100.0f) / split_input.pages.Count);
                    UpdateProgress(nPercent);
                    CheckAbort();
                }
            }

            return bok;
        }
    }
}
