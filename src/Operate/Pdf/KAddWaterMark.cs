/*
 * Stamps a PDF with an image or text watermark on the listed 1-based pages and saves the document.
 * For the preview command it instead renders only the first listed page to a PNG at the target
 * path. CreateStamp builds one Stamp up front with alignment, opacity, rotation and the background
 * flag, and that same object is reused on every page. On each page an image stamp may be rescaled
 * to a share of the page width, then added once or nine times in a 3×3 grid. A failing page is
 * recorded and skipped, and output is written only if at least one page was stamped.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Operate;
using System;
using System.Collections.Generic;
using Aspose.Pdf;
using Aspose.Pdf.Text;

namespace Pdfcore.Src.Operate.Pdf
{
    class KAddWaterMark : KOperateWorkBase
    {
        public KAddWaterMark(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            //流程：
            //1.输入参数的解析
            //2.判断页码是否在文档内
            //3.新建图章并设置参数
            //4.图章打到每页PDF中
            //5.存储PDF文档

            KPdfAddWaterMarkInput input = KPdfAddWaterMarkInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            // The stamp is built before the document is opened. It comes back null when the image
            // file cannot be loaded or when watermark_type is neither 0 nor 1.
            Stamp stamp = CreateStamp(input);
            if (stamp == null)
            {
                strError = "water mask file is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();

            bool bResult = false;

            Document doc = new Document(input.source_path, input.password);
            if (input.cmd == KCommandType.pdf_watermark_preview)
            {
                // Preview keeps only the first requested page, which is also the page SaveImg
                // renders.
                input.pages = new List<int> { input.pages[0] };
            }
            for (int i = 0; i < input.pages.Count; ++i)
            {
                int nPage = input.pages[i];
                try
                {
                    Page page = doc.Pages[nPage];

                    //非文字类型的图片，如果不要原图大小，则会拉伸
                    if (input.watermark_type == 0 && input.is_orgin_size != 1)
                    {
                        // Width becomes size_scale percent of the page width, and height follows
                        // by the same ratio to keep the aspect. A 200×100 stamp on a 600-wide page
                        // at size_scale 50 becomes 300×150. Because the stamp is shared, each page
                        // rescales from the size the previous page left, which keeps the ratio.
                        double w = stamp.Width;
                        stamp.Width = page.PageInfo.Width * (input.size_scale / 100.0);
                        stamp.Height = stamp.Height * (stamp.Width / w);
                    }

                    // multi_line > 0 places the stamp in all nine grid positions. Otherwise it
                    // goes once, at the alignment chosen in SetStampPosition.
                    if (input.multi_line > 0)
                    {
                        AddMultiLine(input, stamp, page);
                    }else
                    {
                        page.AddStamp(stamp);
                    }
                    // Set on the first page that succeeds. A page number outside the document
                    // throws, its message lands in strError, and later pages are still tried.
                    bResult = true;
                }
                catch (Exception e)
                {
                    strError = e.Message;
                }

                // Page work fills progress up to 80: with 4 pages, the first reports 1*80/4 = 20.
                int nProgress = (int)((i + 1) * 80.0f / input.pages.Count);
                UpdateProgress(nProgress, "");
                CheckAbort();
            }
            // Nothing is written when no page succeeded, and false is returned with the last error
            // message.
            if (bResult)
            {
                if(input.cmd == KCommandType.pdf_watermark_preview)
                {
                    SaveImg(doc.Pages[input.pages[0]],input);
                }else
                {
                    doc.Save(input.target_path);
                }
                
                UpdateProgress(100, "");
            }
            doc.Dispose();

            return bResult;
        }

        /// <summary>
        /// Renders the page to PNG in memory and writes it to target_path, scaled to preview_width
        /// when that is positive. Height keeps the MediaBox aspect: width 300 on a 600×800 box
        /// gives 300/600*800 = 400. For pages rotated 90 or 270 degrees the two values are swapped,
        /// giving 400×300, so the bitmap matches the turned page.
        /// </summary>
        protected void SaveImg(Page page, KPdfAddWaterMarkInput input)
        {
            using (var image = new System.Drawing.Bitmap(page.ConvertToPNGMemoryStream()))
            {
                if (input.preview_width > 0)
                {
                    int w = input.preview_width;
                    int h = (int)((input.preview_width / page.MediaBox.Width) * page.MediaBox.Height);
                    if (page.Rotate == Rotation.on90 || page.Rotate == Rotation.on270)
                    {
                        int t = w;
                        w = h;
                        h = t;
                    }
                    using (var scaled = new System.Drawing.Bitmap(image, w, h))
                        scaled.Save(input.target_path, System.Drawing.Imaging.ImageFormat.Png);
                }else
                {
                    image.Save(input.target_path, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// watermark_type 0 makes an image stamp and 1 makes a text stamp. Any other value falls
        /// through the switch with stamp still null, which the caller reports as an error.
        /// </summary>
        protected Stamp CreateStamp(KPdfAddWaterMarkInput input)
        {
            Stamp stamp = null;

            switch (input.watermark_type)
            {
                case 0://image
                    //如果水印图片路径为空，并且是预览模式，则使用文本类型，预览模式不处理错误
                    if (input.image_watermark_path == "" && input.cmd == KCommandType.pdf_watermark_preview)
                    {
                        stamp = new TextStamp("");
                    }
                    else
                    {
                        stamp = CreateImageStamp(input);
                    }
                    break;
                case 1://文字
                    stamp = CreateTextStamp(input);
                    break;
            }

            if (stamp == null)
            {
                return null;
            }

            // Position, opacity, rotation and background are applied once here, so every page and
            // every grid cell shares them.
            SetStampPosition(stamp, input);
            stamp.Opacity = input.opacity;

            SetRotation(stamp, input);

            // is_background > 0 puts the stamp behind the page content instead of over it.
            stamp.Background = input.is_background > 0;
            return stamp;
        }

        /// <summary>
        /// Adds the same stamp nine times, changing only its alignment: rows top, center and bottom
        /// crossed with columns left, center and right. The stamp is left aligned bottom-right
        /// afterwards, and the next call sets alignment again before each add.
        /// </summary>
        protected void AddMultiLine(KPdfAddWaterMarkInput input, Stamp stamp, Page page)
        {
            var va = new VerticalAlignment[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom };
            var ha = new HorizontalAlignment[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right };
            foreach (var alignV in va)
            {
                foreach (var alignH in ha)
                {
                    stamp.HorizontalAlignment = alignH;
                    stamp.VerticalAlignment = alignV;
                    page.AddStamp(stamp);
                }
            }
        }
        protected ImageStamp CreateImageStamp(KPdfAddWaterMarkInput input)
        {
            System.Drawing.Image image = null;
            try
            {
                // Loaded only to check that the image is readable and to read its pixel size.
                image = System.Drawing.Image.FromFile(input.image_watermark_path);
            }
            catch
            {
                return null;
            }

            // The stamp starts at the image's pixel width and height; ProcessImpl may later
            // rescale it to a share of the page width.
            ImageStamp stamp = new ImageStamp(input.image_watermark_path);

            stamp.Height = image.Height;
            stamp.Width = image.Width;
            image.Dispose();
            return stamp;
        }
        protected TextStamp CreateTextStamp(KPdfAddWaterMarkInput input)
        {
            TextStamp stamp = new TextStamp(input.watermark_text);

            // When no font was found, the stamp keeps its default font. Size and ARGB color are
            // always taken from the input.
            Aspose.Pdf.Text.Font font = GetTxtFont(input);
            if( font!=null)
            {
                stamp.TextState.Font = font;
            }
            stamp.TextState.FontSize = input.font_size;

            Aspose.Pdf.Color aspose_color = Color.FromArgb(input.font_color_a, input.font_color_r, input.font_color_g, input.font_color_b);
            stamp.TextState.ForegroundColor = aspose_color;

            return stamp;
        }
        /// <summary>
        /// Maps font codes to font names: 1 simsun, 2 kaiti, 3 Microsoft Yahei, 4 arial, and
        /// anything else simsun. The font repository is reloaded on every call. A lookup that
        /// throws is logged and yields null.
        /// </summary>
        protected Aspose.Pdf.Text.Font GetTxtFont(KPdfAddWaterMarkInput input)
        {
            Aspose.Pdf.Text.FontRepository.LoadFonts();
            Aspose.Pdf.Text.Font font = null;
            try
            {
                switch (input.font)
                {
                    case 1:
                        font = Aspose.Pdf.Text.FontRepository.FindFont("simsun",true);
                        break;
                    case 2:
                        font = Aspose.Pdf.Text.FontRepository.FindFont("kaiti", true);
                        break;
                    case 3:
                        font = Aspose.Pdf.Text.FontRepository.FindFont("Microsoft Yahei", true);
                        break;
                    case 4:
                        font = Aspose.Pdf.Text.FontRepository.FindFont("arial", true);
                        break;
                    default:
                        font = Aspose.Pdf.Text.FontRepository.FindFont("simsun", true);
                        break;
                }
            }catch (Exception e)
            {
                Pdfcore.Src.Log.KLog.WriteLog(e.Message + ":" + e.StackTrace);
            }

            return font;
        }

        protected void SetStampPosition(Stamp stamp, KPdfAddWaterMarkInput input)
        {
            // In multi-line mode alignment is set per grid position by AddMultiLine, so the input
            // alignment is ignored.
            if (input.multi_line > 0)
                return;

            //vertical_alignment;	// 垂直对齐； 1.top，2.middle，3.bottom
            switch (input.vertical_alignment)
            {
                case 1:
                    stamp.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case 2:
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case 3:
                    stamp.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                // Codes outside 1–3, including 0, center the stamp vertically; the horizontal
                // switch below falls back to center the same way.
                default:
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }
            //horizontal_alignment	// 水平对齐：  1.left,2.center,3.right
            switch (input.horizontal_alignment)
            {
                case 1:
                    stamp.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case 2:
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case 3:
                    stamp.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }
        }

        /// <summary>
        /// The input angle is passed to the stamp unchanged, in degrees.
        /// </summary>
        protected void SetRotation(Stamp stamp, KPdfAddWaterMarkInput input)
        {
            stamp.RotateAngle = input.rotate;
        }
    }
}
