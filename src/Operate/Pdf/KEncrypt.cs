/*
 * Opens a PDF and saves an AES-128 encrypted copy to the target path. The single input password
 * both opens the source and becomes the user and owner password of the output, with the default
 * Permissions value. Progress is reported at 0, 30, 60 and 100, and exceptions propagate to the
 * caller.
 */
using Aspose.Pdf;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;

namespace Pdfcore.Src.Operate.Pdf
{
    class KEncrypt : KOperateWorkBase
    {
        public KEncrypt(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            KPdfEncryptInput input = KPdfEncryptInput.Parse(json);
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
            doc.Encrypt(input.password, input.password, default(Permissions), CryptoAlgorithm.AESx128);
            UpdateProgress(60, "");
            CheckAbort();
            doc.Save(input.target_path);
            UpdateProgress(100, "");
            return true;
        }
    }
}
