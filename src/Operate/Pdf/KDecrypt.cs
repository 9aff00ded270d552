/*
 * Opens a password-protected PDF with the supplied password, removes its encryption and saves the
 * unprotected copy to the target path. Progress steps through 0, 30, 60 and 100, with an abort
 * check after each of the first three. Exceptions from opening, decrypting or saving are not
 * caught here, so true means every step finished.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;

namespace Pdfcore.Src.Operate.Pdf
{
    class KDecrypt : KOperateWorkBase
    {
        public KDecrypt(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            KPdfDecryptInput input = KPdfDecryptInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();

            Document doc = new Document(input.source_path, input.password);
            UpdateProgress(30, "");
            CheckAbort();
            doc.Decrypt();
            UpdateProgress(60, "");
            CheckAbort();
            doc.Save(input.target_path);
            UpdateProgress(100, "");
            return true;
        }
    }
}
