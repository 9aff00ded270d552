/*
 * Answers get_file_info and get_files_info. For each file in the request it finds the encryption
 * state, whether the password is correct and the page count, and it asks the native MarioFun call
 * whether the file can go to CAD. It then sends a KOutputFileInfo through the dispatcher. When
 * check_img_pdf is positive it also samples the text of PDF pages to flag image-only and
 * unreadable PDFs, and KScanImagePdf reuses that part through GetDeepInfo. The helpers catch their
 * own exceptions and leave the latest message in m_strErrorInfo. That message goes out with each
 * result, so the error text can come from a step that did not stop the file.
 */
using Aspose.Cells;
using Aspose.Pdf;
using Aspose.Slides;
using Aspose.Words;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.App;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Query;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Pdfcore.Src.Query.FileInfo
{
    class KQueryFileInfo : KQueryWorkBase
    {
        /// <summary>
        /// State shared by the helpers within one file. The image and unreadable flags stay -1
        /// unless GetDeepInfo finishes on a PDF.
        /// </summary>
        public string m_strErrorInfo = "";
        public int m_nImagePdf = -1;
        public int m_nUnReadablePdf = -1;

        public KQueryFileInfo(IDispatcher dispatcher) : base(dispatcher)
        {

        }

        /// <summary>
        /// Runs every file even after one fails, so each file gets its own result. The return value
        /// only says whether all of them succeeded, and the base class turns it into the closing
        /// result.
        /// </summary>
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
                bool bRet = ProcessSingleFile(nTaskId, input, file, json );
                if (!bRet)
                {
                    nErrorCount++;
                }
            }

            return (nErrorCount == 0);
        }

        protected bool ProcessSingleFile(int nTaskId, KInput input, KFilePointer file, JObject json )
        {
            bool bRet = false;
            string errorInfo = "";

            int nPages = -1;
            int nEncrypted = -1;
            int nPwdCorrect = -1;
            int nCanCad = -1;

            KOutputFileInfo output = new KOutputFileInfo();
            // Cleared for each file, so no file reports the flags or error of the one before.
            m_strErrorInfo = "";
            m_nImagePdf = -1;
            m_nUnReadablePdf = -1;

            // When KUtils reports the file as not writable, the work moves to the copy it returns,
            // but only if that path is non-empty. file.path is overwritten, so the results report
            // the temporary path, not the requested one.
            if (!KUtils.IsFileWritable(file.path))
            {
                string tempPath = KUtils.CopyToTempFolder(file.path);
                if(tempPath.Length != 0)
                file.path = tempPath;
            }

            try
            {
          
                // None of these three helpers throws. Each turns a failure into its own code: -1
                // from the encryption check, 0 from the password check and -1 from the page count.
                nEncrypted = IsFileEncrypted(file.path);

                KLog.WriteLog("encrypt:" + nEncrypted + " file:" + file.path);

                nPwdCorrect = IsPwdCorrect(file.path, input.password);

                KLog.WriteLog("is password correct:" + nPwdCorrect + " file:" + file.path);

                nPages = ReadFilePage(file.path, input.password);

                KLog.WriteLog("page count:" + nPages + " file:" + file.path);

                string strJSONIn = json.ToString();
                IntPtr pStrJSONOut = IntPtr.Zero;

                // The full request JSON goes to the native library with the CAD-check code and the
                // task id. No progress callback is passed.
                int ret = fpconvert.PDF.MarioFun(null, fpconvert.PDF.CODE_PDF_CANTO_CAD, nTaskId, strJSONIn, ref pStrJSONOut);
                bool bOk = false;

                // If the library hands back no string, nCanCad stays -1. Otherwise the JSON's ret
                // field gives 1 or 0. A missing ret reads as false, and invalid JSON throws into
                // the catch below.
                if (pStrJSONOut != IntPtr.Zero)
                {
                    string strJSONOut = Marshal.PtrToStringUni(pStrJSONOut);
                    JObject outputJObject = JObject.Parse(strJSONOut);
                    // PtrToStringUni has already copied the text into a managed string, so the
                    // native buffer can be handed back before its contents are used.
                    fpconvert.PDF.MarioRelease(ref pStrJSONOut);
                    bOk = outputJObject.Value<bool>("ret");
                    nCanCad = bOk ? 1 : 0;
                    KLog.WriteLog("can to cad:" + nCanCad + " file:" + file.path);
                }
                output.path = file.path;
                output.page_count = nPages;
                output.is_encrypted = nEncrypted;
                output.is_pwd_correct = nPwdCorrect;
                output.pdf_canto_cad = nCanCad;

                // First result for the file: page count, encryption, password and CAD fields. The
                // image and unreadable fields are still -1 here.
                m_dispatcher.SendResult(nTaskId, output, m_strErrorInfo);

                // The deep check runs only on request because it opens the PDF again and extracts
                // text from up to 15 pages.
                if (input.check_img_pdf > 0)
                {
                    GetDeepInfo(file.path, input.password);

                    KLog.WriteLog("image pdf:" + m_nImagePdf + " file:" + file.path);
                    KLog.WriteLog("unreadable pdf:" + m_nUnReadablePdf + " file:" + file.path);
                }
                bRet = true;
            }
            catch (Exception e)
            {
                m_strErrorInfo = e.Message;
                KLog.WriteLog("GetFileInfo Fail, page:" + nPages + " encrypt:" + nEncrypted + " image pdf:" + m_nImagePdf + " file:" + file.path);
                KLog.WriteLog("GetFileInfo Fail, error:" + e.Message);
                KLog.WriteLog("GetFileInfo Fail, StackTrace:" + e.StackTrace);
                bRet = false;
            }


            // Sent for every file, whether or not the try block finished. After success it repeats
            // the first result and adds the image and unreadable flags. After an exception it is
            // the only result, and it carries the exception message.
            output.path = file.path;
            output.page_count = nPages;
            output.is_encrypted = nEncrypted;
            output.is_image_pdf = m_nImagePdf;
            output.is_unreadable_pdf = m_nUnReadablePdf;
            output.pdf_canto_cad = nCanCad;

            m_dispatcher.SendResult(nTaskId, output, m_strErrorInfo);

            return bRet;
        }

        /// <summary>
        /// Returns 1 or 0 according to the detector of the library that matches the extension. The
        /// check is case-insensitive. Any other extension gives -1, and an exception also gives -1
        /// after its message is logged and recorded.
        /// </summary>
        protected int IsFileEncrypted(string strFile)
        {
            int nEncrypt = -1;

            try
            {
                string strExt = Path.GetExtension(strFile).ToLower();

                if (strExt == ".pdf")
                {
                    using (Aspose.Pdf.Facades.PdfFileInfo info = new Aspose.Pdf.Facades.PdfFileInfo(strFile))
                    {
                        if (info.IsEncrypted)
                            nEncrypt = 1;
                        else
                            nEncrypt = 0;
                    }
                }
                else if (strExt == ".doc" || strExt == ".docx")
                {
                    Aspose.Words.FileFormatInfo info = Aspose.Words.FileFormatUtil.DetectFileFormat(strFile);
                    if (info.IsEncrypted)
                        nEncrypt = 1;
                    else
                        nEncrypt = 0;
                }
                else if (strExt == ".ppt" || strExt == ".pptx")
                {
                    IPresentationInfo info = PresentationFactory.Instance.GetPresentationInfo(strFile);
                    if (info.IsEncrypted)
                        nEncrypt = 1;
                    else
                        nEncrypt = 0;
                }
                else if (strExt == ".xls" || strExt == ".xlsx")
                {

                    Aspose.Cells.FileFormatInfo info = Aspose.Cells.FileFormatUtil.DetectFileFormat(strFile);
                    if (info.IsEncrypted)
                        nEncrypt = 1;
                    else
                        nEncrypt = 0;
                }
            }
            catch (Exception e)
            {
                nEncrypt = -1;
                KLog.WriteLog("ReadFilePage fail, path:" + strFile);
                KLog.WriteLog("ReadFilePage fail, exception:" + e.Message);

                m_strErrorInfo = e.Message;
            }

            return nEncrypt;
        }

        /// <summary>
        /// Only PDFs are checked, and other files give -1. Example: an unencrypted PDF gives -1,
        /// and an encrypted one with a null or empty password gives 0. One that opens and decrypts
        /// with the given password gives 1.
        /// </summary>
        protected int IsPwdCorrect(string strFile, string strPassword)
        {
            int nCorrect = -1;

            try
            {
                string strExt = Path.GetExtension(strFile).ToLower();

                if (strExt == ".pdf")
                {
                    using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(strFile, strPassword))
                    {
                        if (!doc.IsEncrypted)
                            nCorrect = -1;
                        else if (doc.IsEncrypted && (strPassword == "" || strPassword == null))
                            nCorrect = 0;
                        else
                        {
                            doc.Decrypt();
                            nCorrect = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while opening or decrypting, such as a rejected password, counts as
                // an incorrect password, not as unknown.
                nCorrect = 0;
                KLog.WriteLog("ReadFilePage fail, path:" + strFile);
                KLog.WriteLog("ReadFilePage fail, exception:" + e.Message );

                m_strErrorInfo = e.Message;
            }

            return nCorrect;
        }

        /// <summary>
        /// Picks a counter by extension: PDF pages, Word pages, PowerPoint slides or Excel
        /// worksheets. A single image counts as one page. An unlisted extension or a caught
        /// exception gives -1, and only exceptions record an error message.
        /// </summary>
        protected int ReadFilePage(string strFile, string strPassword )
        {
            int nPage = -1;

            try
            {
                switch ( Path.GetExtension(strFile).ToLower())
                {
                    case ".pdf":
                        {
                            nPage = ReadPdfPage(strFile, strPassword);
                            break;
                        }
                    case ".doc":
                    case ".docx":
                        {
                            nPage = ReadWordPage(strFile);
                            break;
                        }
                    case ".ppt":
                    case ".pptx":
                        {
                            nPage = ReadPptPage( strFile );
                            break;
                        }
                    case ".xls":
                    case ".xlsx":
                        {
                            nPage = ReadExcelPage(strFile);
                            break;
                        }
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                    case ".tif":
                    case ".tiff":
                    case ".gif":
                        {
                            nPage = 1;
                            break;
                        }

                }
            }
            catch (Exception e)
            {
                nPage = -1;
                KLog.WriteLog("ReadFilePage fail, path:" + strFile);
                KLog.WriteLog("ReadFilePage fail, exception:" + e.Message);

                m_strErrorInfo = e.Message;
            }

            return nPage;
        }


        /// <summary>
        /// Opens the PDF with the password and returns the page count. A missing file or a failure
        /// to open throws to the caller.
        /// </summary>
        protected int ReadPdfPage(string strFile, string strPassword)
        {
            if (!System.IO.File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }

            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(strFile, strPassword))
            {
                return doc.Pages.Count;
            }
        }

        /// <summary>
        /// A parse failure is logged and returns -1.
        /// </summary>
        protected int ReadWordPage(string strFile)
        {
            // A missing file throws instead of returning -1. ReadFilePage catches it, so the page
            // count is still -1, but the message is recorded.
            if (!System.IO.File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }

            int nPage = 0;

            try
            {
                Aspose.Words.Document doc = new Aspose.Words.Document(strFile);
                nPage = doc.PageCount;
            }
            catch (Exception e)
            {
                nPage = -1;
                KLog.WriteLog("ReadFilePage word fail, exception:" + e.Message);
            }

            return nPage;

        }

        /// <summary>
        /// Counts slides. A missing file throws to the caller, and a failure to open returns -1
        /// after logging.
        /// </summary>
        protected int ReadPptPage(string strFile)
        {
            if (!System.IO.File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }

            int nPage = 0;

            try
            {
                using (Aspose.Slides.Presentation pres = new Aspose.Slides.Presentation(strFile))
                {
                    nPage = pres.Slides.Count;
                }
            }
            catch (Exception e)
            {
                nPage = -1;
                KLog.WriteLog("ReadFilePage ppt fail, exception:" + e.Message);
            }

            return nPage;
        }


        /// <summary>
        /// The page count of a workbook is its number of worksheets, not its printed pages. A
        /// missing file throws, and a failure to open returns -1.
        /// </summary>
        protected int ReadExcelPage(string strFile)
        {
            if (!System.IO.File.Exists(strFile))
            {
                throw new Exception("file not exist.");
            }

            int nPage = 0;

            try
            {
                Workbook book = new Workbook(strFile);
                nPage = book.Worksheets.Count;
            }
            catch (Exception e)
            {
                nPage = -1;
                KLog.WriteLog("ReadFilePage excel fail, exception:" + e.Message);
            }

            return nPage;
        }

        /// <summary>
        /// Samples up to 15 pages of a PDF and sets m_nImagePdf and m_nUnReadablePdf. It returns
        /// true only when both were computed. It uses no dispatcher, so it also works on an
        /// instance built with null.
        /// </summary>
        public bool GetDeepInfo(string strFile, string strPassword)
        {
            bool ret = false;

            try
            {
                string strExt = Path.GetExtension(strFile).ToLower();
                // Non-PDF files return false without touching the flags, so they keep the -1 set
                // for each file.
                if ( strExt!= ".pdf")
                {
                    return ret;
                }
                if (!System.IO.File.Exists(strFile))
                {
                    throw new Exception("file not exist.");
                }

                Aspose.Pdf.Document doc = new Aspose.Pdf.Document(strFile, strPassword);
                int nImagePage = 0;
                int nUnknownPage = 0;
                int nCount = 0;

                int nMaxCheckPage = 15;

                string strPageText;

                Dictionary<string, int> dicText = new Dictionary<string, int>();

                // Pages are checked in order. A page whose text extraction throws is skipped and
                // does not count toward the 15.
                foreach (Aspose.Pdf.Page page in doc.Pages)
                {
                    try
                    {
                        strPageText = GetPageText(page);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (IsImagePage(strPageText, dicText))
                        nImagePage++;

                    if (IsUnknownText(strPageText))
                        nUnknownPage++;

                    nCount++;
                    if (nCount >= nMaxCheckPage)
                        break;
                }
                doc.Dispose();

                // Example: with 15 pages sampled and 8 judged image pages, 8/15 ≈ 0.53 marks an
                // image PDF, while 4 unreadable pages give ≈ 0.27 and stay below 0.3. If every
                // page threw, nCount is 0, both ratios are NaN, and both flags become 0.
                if (nImagePage*1.0 / nCount >= 0.5)
                    m_nImagePdf = 1;
                else
                    m_nImagePdf = 0;


                if (nUnknownPage * 1.0 / nCount >= 0.3)
                    m_nUnReadablePdf = 1;
                else
                    m_nUnReadablePdf = 0;

                ret = true;
            }
            catch (Exception e)
            {
                ret = false;
                KLog.WriteLog("IsImagePdf fail, path:" + strFile);
                KLog.WriteLog("IsImagePdf fail, exception:" + e.Message );
                m_strErrorInfo = e.Message;
            }

            return ret;
        }


        /// <summary>
        /// A page is unreadable when more than 40% of its characters fall outside printable ASCII,
        /// Latin-1 letters and symbols, CJK unified ideographs, general punctuation and CJK symbols
        /// and punctuation.
        /// </summary>
        protected bool IsUnknownText(string strText)
        {
            int nUnknownCount = 0;
            char[] charArray = strText.ToCharArray();
            for (int i = 0; i < strText.Length; ++i)
            {
                char ch = charArray[i];
                if (ch >= 0x20 && ch <= 0x7E)
                {
                    
                }
                else if (ch >= 0xA0 && ch <= 0xFF)
                {

                }
                else if (ch >= 0x4E00 && ch <= 0x9FCB)
                {

                }
                else if (ch >= 0x2000 && ch <= 0x206F)
                {

                }
                else if (ch >= 0x3000 && ch <= 0x303F)
                {

                }
                else
                {
                    nUnknownCount++;
                }
            }

            // Example: 10 characters with 5 outside those ranges give 0.5, which is above 0.4.
            // Empty text gives 0/0, which is NaN, so the comparison is false and an empty page is
            // never unreadable.
            double dPercent = nUnknownCount * 1.0 / strText.Length;
            if (dPercent > 0.4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes NULs, line breaks and spaces, so the length that IsImagePage checks counts only
        /// visible characters.
        /// </summary>
        protected string GetPageText( Aspose.Pdf.Page page)
        {
            Aspose.Pdf.Text.TextAbsorber absorber = new Aspose.Pdf.Text.TextAbsorber();
            page.Accept(absorber);
            string strText = absorber.Text;
            strText = strText.Replace("\0","");
            strText = strText.Replace("\r", "");
            strText = strText.Replace("\n", "");
            strText = strText.Replace(" ", "");

            return strText;
        }


        /// <summary>
        /// A page with 10 visible characters or fewer counts as an image page outright. Longer text
        /// counts only if it repeats earlier pages, as judged by CalcSimilar.
        /// </summary>
        protected bool IsImagePage(string strPageText, Dictionary<string, int> dic)
        {
            if (strPageText.Length > 10)
            {
                return CalcSimilar(strPageText, dic);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Records in dic each page text seen so far with a count of how often that text or a near
        /// copy has appeared. It returns true once a count passes 2. Example: the same text on
        /// three pages is added with 1, raised to 2 and then to 3, so only the third page returns
        /// true.
        /// </summary>
        protected bool CalcSimilar( string strText, Dictionary<string, int> dic )
        {
            bool bFindSimilar = false;

            if ( dic.ContainsKey(strText) )
            {
                dic[strText]+=1;
                if (dic[strText] > 2)
                {
                    bFindSimilar = true;
                    KLog.WriteLog("重复文本, src:" + strText);
                }
            }
            else
            {
                // Texts reach this point only when longer than 10 characters, so both Substring
                // calls stay in range. strLeft drops the last two characters and strRight the
                // first two. The first stored key, in dictionary order, that is longer than such a
                // part, shorter than twice its length and contains it gets the count, and the
                // method returns without storing the new text. Example: for ABCDEFGHIJKL the parts
                // are ABCDEFGHIJ and CDEFGHIJKL, so a stored key ABCDEFGHIJXY matches.
                string strLeft = strText.Substring(0, strText.Length - 2);
                string strRight = strText.Substring(2, strText.Length - 2);
                foreach (string key in dic.Keys)
                {
                    if ( key.Length > strLeft.Length && key.Length < strLeft.Length*2 && key.Contains(strLeft))
                    {
                        dic[key]+=1;
                        if (dic[key] > 2)
                        {
                            bFindSimilar = true;
                            KLog.WriteLog("相似文本, src:" + key + "    text:" + strText);
                        }

                        return bFindSimilar;
                    }

                    if (key.Length > strRight.Length && key.Length < strRight.Length*2 && key.Contains(strRight))
                    {
                        dic[key]+=1;
                        if (dic[key] > 2)
                        {
                            bFindSimilar = true;
                            KLog.WriteLog("相似文本, src:" + key + "    text:" + strText);
                        }

                        return bFindSimilar;
                    }
                }

                // With no near match, the text becomes a new key with count 1.
                dic.Add(strText,1);
            }

            return bFindSimilar;

        }
    }
}
