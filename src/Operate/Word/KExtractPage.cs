/*
 * Builds a document from chosen pages of a Word file. Each requested page is extracted with
 * Aspose.Words, its trailing page break is removed, and the page either becomes the new document
 * or is appended to it. A page that fails is skipped and its message is kept in strError. The
 * result is saved only when at least one page succeeded.
 */
using Aspose.Words;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using System;

namespace Pdfcore.Src.Operate.Word
{
    /// <summary>
    /// Copies the chosen pages, in the order given, into one new document.
    /// </summary>
    class KExtractPage : KOperateWorkBase
    {
        public KExtractPage(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            // Becomes true once any page succeeds, so the task passes even when other pages fail;
            // strError then still holds the last failure.
            bool bResult = false;
            KPdfExtractPageInput input = KPdfExtractPageInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();
            Document src = new Document(input.source_path);
            Document dst = null;
            // A page listed twice is copied twice; an empty list saves nothing and returns false
            // with an empty strError.
            for (int i = 0; i < input.pages.Count; ++i)
            {
                try
                {
                    // Page numbers are 1-based; a page keeps the break that ended it, which is
                    // removed so that no empty page follows it.
                    Document page = src.ExtractPages(input.pages[i] - 1, 1);
                    foreach (Section section in page.Sections)
                    {
                        SplitPageBreakCorrector.ProcessSection(section);
                    }
                    if (dst == null)
                        dst = page;
                    else
                        dst.AppendDocument(page, ImportFormatMode.KeepSourceFormatting);
                    bResult = true;
                }
                catch (Exception exp)
                {
                    strError = exp.Message;
                }
                UpdateProgress((i + 1) * 100 / input.pages.Count, "");
                CheckAbort();
            }

            if (bResult)
            {
                dst.Save(input.target_path);
                UpdateProgress(100, "");
            }

            return bResult;
        }
    }
}
