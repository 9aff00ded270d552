/*
 * Saves every image resource on the requested PDF pages as a JPEG file in a target directory,
 * named page<page>_<index>.jpg. Each image is saved on its own, so a failure records its error and
 * the next image is tried, and the result is true if any image was saved. Progress blends the
 * fraction of images done on the current page with the count of pages done. MirrorImageV flips an
 * image file in place and logs failures instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using Pdfcore.Src.Log;
using System.Drawing;
using System.Drawing.Imaging;

namespace Pdfcore.Src.Operate.Pdf
{
    class KExtractImage : KOperateWorkBase
    {
        public KExtractImage(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KPdfExtractImageInput extract_input = KPdfExtractImageInput.Parse(json);
            if (extract_input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0);
            CheckAbort();

            bool bok = false;
            // Opening the document is outside any try, so a bad path or password throws to the
            // caller.
            Aspose.Pdf.Document doc = new Aspose.Pdf.Document(extract_input.source_path, extract_input.password);
            for (int i = 0; i < extract_input.pages.Count; i++)
            {
                int pageno = extract_input.pages[i];
                // Page and image collections here are 1-based, so pageno is used as given and
                // images are indexed by j + 1; a page number outside the document throws outside
                // the per-image try.
                Aspose.Pdf.XImageCollection imageCollection = doc.Pages[pageno].Resources.Images;
                for (int j = 0; j < imageCollection.Count; j++)
                {
                    int imgno = j + 1;
                    try
                    {
                        string strImageName = string.Format("page{0:G}_{1:G}.jpg", pageno, imgno);
                        string imgPath = Path.Combine(extract_input.target_dir, strImageName);
                        Aspose.Pdf.XImage ximg = imageCollection[imgno];
                        using (FileStream fs = new FileStream(imgPath, FileMode.Create))
                        {
                            ximg.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }

                        bok = true;
                    }
                    catch (System.Exception ex)
                    {
                        strError = ex.Message;
                    }

                    // For example, the second of 4 images on the first of 2 pages gives (0.5 + 0)
                    // * 100 / 2 = 25; a page with no images adds no progress step.
                    float fImageDone = (float)imgno / imageCollection.Count;
                    int nPercent = (int)((fImageDone + i) * 100.0f / extract_input.pages.Count);
                    UpdateProgress(nPercent);
                    CheckAbort();
                }
            }

            return bok;
        }

        protected void MirrorImageV(string strImagePath)
        {
            try
            {
                // Read from a copy in memory, so the file is not held open while it is replaced.
                using (Image img = Image.FromStream(new MemoryStream(File.ReadAllBytes(strImagePath))))
                {
                    // Rotating 180 degrees and then flipping horizontally amounts to a single
                    // top-to-bottom flip.
                    img.RotateFlip(RotateFlipType.Rotate180FlipX);
                    img.Save(strImagePath);
                }
            }
            catch (Exception e)
            {
                KLog.WriteLog("KExtractImage.MirrorImageV " + e.Message);
            }
        }
    }
}
