/*
 * Appends every page of each listed PDF, in list order, to a new document and saves it to the
 * target path. The first file that fails to open or copy stops the merge, sets the error and skips
 * the save. Copying fills progress up to 80, and the save step sets 100.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using Aspose.Pdf;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Operate.Pdf
{
    internal class KMerge : KOperateWorkBase
    {
        public KMerge(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KMergeInput merge_input = KMergeInput.Parse(json);
            if (merge_input == null)
            {
                strError = "param is incorrect.";
                return false;
            }


            UpdateProgress(0);
            CheckAbort();

            // Starts true, so an empty file list skips the loop and still saves an empty document.
            bool bsucc = true;
            Document mergeDoc = new Document();
            for (int i = 0; i < merge_input.files.Count; i++)
            {
                KFilePointer filePointer = merge_input.files[i];
                try
                {
                    using (Document srcDoc = new Document(filePointer.path))
                    {
                        int nPageCount = srcDoc.Pages.Count;
                        for (int j = 0; j < nPageCount; j++)
                        {
                            int pageno = j + 1;
                            Page srcPage = srcDoc.Pages[pageno];
                            mergeDoc.Pages.Add(srcPage);
                            float fPageDone = (float)pageno / nPageCount;
                            // For example, page 3 of 4 in the second of 2 files gives (0.75 + 1) *
                            // 80 / 2 = 70.
                            int progress = (int)(((fPageDone + i) * 80.0f) / merge_input.files.Count);
                            UpdateProgress(progress);
                            CheckAbort();
                        }
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.Message;
                    bsucc = false;
                    // Stops at the first failure, so pages already appended are never saved.
                    break;
                }
                CheckAbort();
            }

            if (bsucc)
            {
                mergeDoc.Save(merge_input.target_path);
                UpdateProgress(100);
            }

            return bsucc;
        }
    }
}
