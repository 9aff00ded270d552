/*
 * Builds a new presentation from selected slides of a source presentation, in the order the
 * 1-based page numbers are listed, and saves it to the target path. Each slide is cloned in its
 * own try block, so a bad page number records its message in strError and the loop moves on. The
 * file is written only if at least one slide was copied.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using System;

namespace Pdfcore.Src.Operate.PPT
{
    class KExtractPage : KOperateWorkBase
    {
        public KExtractPage(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            bool bResult = false;
            KPdfExtractPageInput input = KPdfExtractPageInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();
            using (Presentation src = new Presentation(input.source_path))
            using (Presentation dst = new Presentation())
            {
                // A new Presentation starts with one blank slide; removing it leaves the output
                // holding only cloned slides.
                dst.Slides.RemoveAt(0);
                for (int i = 0; i < input.pages.Count; ++i)
                {
                    try
                    {
                        // Page numbers are 1-based, so page 1 maps to index 0. A number outside
                        // the source range throws into the catch below.
                        ISlide slide = src.Slides[input.pages[i] - 1];
                        dst.Slides.InsertClone(i, slide);
                        // Set inside the loop so the output matches the source slide size; the
                        // cloned content already has that size and is not scaled.
                        dst.SlideSize.SetSize(src.SlideSize.Size.Width, src.SlideSize.Size.Height, SlideSizeScaleType.DoNotScale);
                        bResult = true;
                    }
                    catch (Exception exp)
                    {
                        // strError keeps only the last failure, and it is still returned when
                        // other pages succeeded and the method reports true.
                        strError = exp.Message;
                    }
                    UpdateProgress((i + 1) * 100 / input.pages.Count, "");
                    CheckAbort();
                }

                // With an empty page list, or no successful clone, nothing is saved and false is
                // returned.
                if (bResult)
                {
                    Aspose.Slides.Export.SaveFormat format = Aspose.Slides.Export.SaveFormat.Ppt;
                    string ext = System.IO.Path.GetExtension(input.target_path).ToLower();
                    if (ext == ".pptx")
                    {
                        format = Aspose.Slides.Export.SaveFormat.Pptx;
                    }
                    dst.Save(input.target_path, format);
                    UpdateProgress(100, "");
                }
            }

            return bResult;
        }
    }
}
