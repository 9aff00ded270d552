/*
 * Concatenates the slides of every listed presentation, file by file and in slide order, into one
 * new presentation. The result is always saved as Pptx to the target path, whatever its extension.
 * Progress rises to 90 in proportion to files finished (2 of 4 files gives 2*90/4 = 45), and 100
 * is reported after saving. Exceptions are not caught here and leave the output unsaved.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using System;

namespace Pdfcore.Src.Operate.PPT
{
    class KPptMerge : KOperateWorkBase
    {
        public KPptMerge(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            KMergeInput merge = KMergeInput.Parse(json);
            if (merge == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();

            Presentation dst = new Presentation();
            // Drops the blank slide a new Presentation starts with, so the output holds only
            // cloned slides.
            dst.Slides.RemoveAt(0);
            Presentation src = null;
            int n = merge.files.Count;
            for (int i = 0; i < n; ++i)
            {
                src = new Presentation(merge.files[i].path);
                for (int j = 0; j < src.Slides.Count; ++j)
                {
                    dst.Slides.AddClone(src.Slides[j]);

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                src.Dispose();
                UpdateProgress((i + 1) * 90 / n, "");
                CheckAbort();
            }


            Aspose.Slides.Export.SaveFormat format = Aspose.Slides.Export.SaveFormat.Pptx;
            dst.Save(merge.target_path, format);
            dst.Dispose();

            UpdateProgress(100, "");
            return true;
        }
    }
}
