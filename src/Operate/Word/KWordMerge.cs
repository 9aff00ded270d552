using Aspose.Words;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;

namespace Pdfcore.Src.Operate.Word
{
    /// <summary>
    /// Appends every file's content, in list order, to the first file's.
    /// </summary>
    class KWordMerge : KOperateWorkBase
    {
        public KWordMerge(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            KMergeInput merge = KMergeInput.Parse(json);
            if (merge == null || merge.files.Count == 0)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();

            Document dst = new Document(merge.files[0].path);
            int n = merge.files.Count;
            for (int i = 1; i < n; ++i)
            {
                dst.AppendDocument(new Document(merge.files[i].path), ImportFormatMode.KeepSourceFormatting);
                // Merging takes progress up to 90 percent; the last 10 is left for saving.
                UpdateProgress((i + 1) * 90 / n, "");
                CheckAbort();
            }

            dst.Save(merge.target_path);
            UpdateProgress(100, "");
            return true;
        }
    }
}
