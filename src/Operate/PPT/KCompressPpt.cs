/*
 * Recompresses the pictures of a presentation as JPEG, at a quality picked from compress_type, and
 * saves the result to the target path. It first re-encodes every entry of the presentation's image
 * collection. It then visits each slide for a picture background (its own, or else its layout's)
 * and for picture fills of AutoShape and PictureFrame shapes. A recompressed copy replaces the
 * stored image only when its JPEG bytes are fewer than the stored bytes, so no image grows.
 * Failures after parsing are caught and returned through strError, and the presentation is
 * disposed in every case.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using Newtonsoft.Json.Linq;

using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol.Operate;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Pdfcore.Src.Operate.PPT
{
    class KCompressPpt : KOperateWorkBase
    {
        public KCompressPpt(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        /// <summary>
        /// Returns true only when the whole sequence, including the save, finishes without an
        /// exception. A null parse result ends the task before any progress is reported.
        /// </summary>
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            bool bResult = false;
            KCompressInput input = KCompressInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();
            Presentation src = null;
            try
            {
                // compress_type 1 gives quality 75 and 3 gives 25; every other value, including 2,
                // keeps 50. The long type matches the EncoderParameter overload used for quality.
                long qualityValue = 50L;
                if (input.compress_type == 1)
                    qualityValue = 75L;
                else if (input.compress_type == 3)
                    qualityValue = 25L;
                // The JPEG encoder is looked up once and shared by every re-encode below. The same
                // single-entry parameter set carries the quality to each Image.Save call.
                ImageCodecInfo imageCodec = GetEncoder(ImageFormat.Jpeg);
                System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameter quality = new EncoderParameter(qualityEncoder, qualityValue); 
                EncoderParameters encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = quality;
                bResult = true;

                // 打开源Presentation文档  
                src = new Presentation(input.source_path);


                int nExecuteCount = 0;
                // Progress counts images and slides together. With 3 images and 2 slides nCount is
                // 5, so the first image reports 1*100/5 = 20 and the last slide reports 100. If
                // both counts are zero neither loop runs, so the division is never reached.
                int nCount = src.Images.Count + src.Slides.Count;
                // 压缩图片  
                foreach (IPPImage image in src.Images)
                {
                    // Each image is written into a memory stream as JPEG and decoded back, so
                    // ms.Length is the size of the compressed copy compared below.
                    Image img = image.SystemImage;
                    MemoryStream ms = new MemoryStream();

                    img.Save(ms, imageCodec, encoderParams);

                    Image imgCompressed = Image.FromStream(ms);

                    // 如果压缩后的图片副本的大小小于原图片则替换原图片  
                    if (image.BinaryData.Length > ms.Length)
                        image.ReplaceImage(imgCompressed);

                    img.Dispose();
                    imgCompressed.Dispose();
                    ms.Dispose();

                    UpdateProgress((nExecuteCount + 1) * 100 / nCount, "");
                    CheckAbort();
                    ++nExecuteCount;
                }

                // 压缩所有幻灯片的图片：  
                foreach (ISlide slide in src.Slides)
                {
                    // The slide's own picture background takes priority. The layout background is
                    // examined only when the slide's background is not a picture fill.
                    Slide itemSlide = (Slide)slide;
                    if (itemSlide.Background.FillFormat.FillType == FillType.Picture)
                    {
                        IPPImage backImg = itemSlide.Background.FillFormat.PictureFillFormat.Picture.Image;
                        Image imgBack = backImg.SystemImage;
                        MemoryStream ms = new MemoryStream();
                        imgBack.Save(ms, imageCodec, encoderParams);
                        Image imgCompressed = Image.FromStream(ms);

                        // 如果压缩后的图片副本的大小小于原图片则替换原图片  
                        if (backImg.BinaryData.Length > ms.Length)
                            backImg.ReplaceImage(imgCompressed);

                        imgBack.Dispose();
                        imgCompressed.Dispose();
                        ms.Dispose();
                    }
                    else if (itemSlide.LayoutSlide.Background.FillFormat.FillType == FillType.Picture)
                    {
                        IPPImage backImg = itemSlide.LayoutSlide.Background.FillFormat.PictureFillFormat.Picture.Image;
                        Image imgBack = backImg.SystemImage;
                        MemoryStream ms = new MemoryStream();
                        imgBack.Save(ms, imageCodec, encoderParams);
                        Image imgCompressed = Image.FromStream(ms);

                        // 如果压缩后的图片副本的大小小于原图片则替换原图片  
                        if (backImg.BinaryData.Length > ms.Length)
                            backImg.ReplaceImage(imgCompressed);

                        imgBack.Dispose();
                        imgCompressed.Dispose();
                        ms.Dispose();
                    }

                    // Only AutoShape and PictureFrame shapes with a picture fill are handled;
                    // other shape types are left untouched by this loop.
                    foreach (IShape shape in itemSlide.Shapes)
                    {
                        if (shape is AutoShape)
                        {
                            AutoShape itemshape = (AutoShape)shape;
                            if (itemshape.FillFormat.FillType == FillType.Picture)
                            {
                                IPPImage itemImg = itemshape.FillFormat.PictureFillFormat.Picture.Image;
                                Image imgBack = itemImg.SystemImage;
                                MemoryStream ms = new MemoryStream();
                                imgBack.Save(ms, imageCodec, encoderParams);
                                Image imgCompressed = Image.FromStream(ms);

                                // 如果压缩后的图片副本的大小小于原图片则替换原图片  
                                if (itemImg.BinaryData.Length > ms.Length)
                                    itemImg.ReplaceImage(imgCompressed);

                                imgBack.Dispose();
                                imgCompressed.Dispose();
                                ms.Dispose();
                            }
                        }
                        else if (shape is PictureFrame)
                        {
                            IPictureFrame itemPic = (IPictureFrame)shape;
                            if (itemPic.FillFormat.FillType == FillType.Picture)
                            {
                                IPPImage itemImg = itemPic.FillFormat.PictureFillFormat.Picture.Image;
                                Image imgBack = itemImg.SystemImage;
                                MemoryStream ms = new MemoryStream();
                                imgBack.Save(ms, imageCodec, encoderParams);
                                Image imgCompressed = Image.FromStream(ms);

                                // 如果压缩后的图片副本的大小小于原图片则替换原图片  
                                if (itemImg.BinaryData.Length > ms.Length)
                                    itemImg.ReplaceImage(imgCompressed);

                                imgBack.Dispose();
                                imgCompressed.Dispose();
                                ms.Dispose();
                            }
                        }
                    }
                    // Each slide advances progress by one unit, however many pictures it held.
                    UpdateProgress((nExecuteCount + 1) * 100 / nCount, "");
                    CheckAbort();
                    ++nExecuteCount;
                }

                // bResult was set before the file was opened, so reaching here means no exception
                // occurred; only the catch block clears it.
                if (bResult)
                {
                    Aspose.Slides.Export.SaveFormat format = Aspose.Slides.Export.SaveFormat.Ppt;
                    // Only a .pptx extension, compared after ToLower so case does not matter,
                    // selects Pptx. Any other extension, or none, saves in the older Ppt format.
                    string ext = Path.GetExtension(input.target_path).ToLower();
                    if (ext == ".pptx")
                    {
                        format = Aspose.Slides.Export.SaveFormat.Pptx;
                    }
                    // 保存压缩后的文档  
                    src.Save(input.target_path, format);
                    UpdateProgress(100, "");
                }
            }
            catch (Exception exp)
            {
                // Only the exception message is returned, and the partially processed presentation
                // is not saved.
                strError = exp.Message;
                bResult = false;
            }
            finally
            {
                // src stays null if the Presentation constructor threw, hence the null-conditional
                // dispose.
                src?.Dispose();
            }
            return bResult;
        }
        /// <summary>
        /// Scans the installed GDI+ encoders for the one whose FormatID matches the format's GUID,
        /// and returns null when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
