/*
 * Answers get_page_count. Each file in the request gets its own KOutputPage, and then the base
 * class sends the overall result, which is 1 only if no file failed. Only paths ending in .pdf, in
 * any letter case, are opened, using the request's password. Other files report 0 pages with
 * result 1.
 */
using Aspose.Pdf;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Query;
using System;
using System.IO;

namespace Pdfcore.Src.Query.Page
{
    class KQueryPage : KQueryWorkBase
    {
        public KQueryPage(IDispatcher dispatcher) : base(dispatcher)
        {

        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            int nErrorCount = 0;

            KInput input = KInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            foreach (KFilePointer file in input.files)
            {
                bool bRet = ProcessSingleFile(nTaskId, input, file);
                if (!bRet)
                {
                    nErrorCount++;
                }
            }

            return (nErrorCount == 0);
        }

        protected bool ProcessSingleFile(int nTaskId, KInput input, KFilePointer file)
        {
            bool bRet = false;

            string errorInfo = "";
            KOutputPage output = new KOutputPage();
            output.path = file.path;
            output.page_count = -1;

            try
            {
                output.page_count = ReadFilePage(file.path, input.password);
                output.result = 1;
                bRet = true;
            }
            catch (Exception e)
            {
                // A missing PDF, a rejected password or a parse error lands here. The file reports
                // page_count -1, result 0 and the exception text.
                output.page_count = -1;
                output.result = 0;
                errorInfo = e.Message;
            }

            m_dispatcher.SendResult(nTaskId, output, errorInfo);

            return bRet;
        }

        /// <summary>
        /// Only the path's last extension counts, after lowering it. So a.PDF is read, while
        /// a.pdf.bak falls through with 0 pages.
        /// </summary>
        protected int ReadFilePage(string strFile, string strPassword)
        {
            int nPage = 0;

            switch ( Path.GetExtension(strFile).ToLower())
            {
                // 文件
                case ".pdf":
                    {
                        nPage = ReadPdfPage(strFile, strPassword);
                        break;
                    }
            }

            return nPage;
        }

        protected int ReadPdfPage(string strFile, string strPassword )
        {
            if (!System.IO.File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }

            using (Document doc = new Document(strFile, strPassword))
            {
                return doc.Pages.Count;
            }
        }

        protected int ReadWordPage(string file)
        {
            return 0;
        }

        protected int ReadPptPage(string file)
        {
            return 0;
        }

    }
}
