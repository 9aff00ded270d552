/*
 * Deletes the listed 1-based pages from a PDF and saves the result. When the list is empty it
 * returns false without saving. Progress reaches 80 across the deletions and 100 after the save.
 */
using Aspose.Pdf;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using System;

namespace Pdfcore.Src.Operate.Pdf
{
    class KDeletePage : KOperateWorkBase
    {
        public KDeletePage(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            KPdfDeletePageInput input = KPdfDeletePageInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();

            bool bResult = false;

            // Deleting from the highest number down keeps the remaining numbers pointing at their
            // original pages: for [2, 5], page 5 goes first, then 2. A number listed twice deletes
            // two pages, because after the first deletion the next page has moved into that slot.
            input.pages.Sort();
            input.pages.Reverse();

            Document doc = new Document(input.source_path, input.password);
            for (int i = 0; i < input.pages.Count; ++i)
            {
                int nPage = input.pages[i];
                doc.Pages.Delete(nPage);
                bResult = true;
                int nProgress = (int)((i + 1) * 80.0f / input.pages.Count);
                UpdateProgress(nProgress, "");
                CheckAbort();

            }
            if (bResult)
            {
                doc.Save(input.target_path);
                UpdateProgress(100, "");
            }
            return bResult;
        }
    }
}
