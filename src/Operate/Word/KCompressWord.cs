/*
 * Compresses a Word document by re-encoding its embedded images through GDI+ at a JPEG quality
 * chosen from compress_type, then saving to the target path. Progress runs over the images up to
 * 90 percent, with an abort check after each one, and reaches 100 after the save.
 */
using Aspose.Words;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol.Operate;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Pdfcore.Src.Operate.Word
{
    /// <summary>
    /// Re-encodes the document's pictures as JPEG and keeps each only when it is smaller.
    /// </summary>
    class KCompressWord : KOperateWorkBase
    {
        public KCompressWord(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            KCompressInput input = KCompressInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0, "");
            CheckAbort();

            // compress_type 1 gives quality 75, 3 gives 25, and 2 or any other value gives 50;
            // lower quality means smaller images.
            long qualityValue = 50L;
            if (input.compress_type == 1)
                qualityValue = 75L;
            else if (input.compress_type == 3)
                qualityValue = 25L;
            ImageCodecInfo imageCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qualityValue);

            Document doc = new Document(input.source_path);
            // Collects every shape that carries an image, including shapes in nested nodes,
            // because of the true argument.
            Shape[] shapes = doc.GetChildNodes(NodeType.Shape, true).OfType<Shape>().Where(s => s.HasImage).ToArray();
            for (int i = 0; i < shapes.Length; ++i)
            {
                byte[] data = shapes[i].ImageData.ImageBytes;
                using (Image img = Image.FromStream(new MemoryStream(data)))
                using (MemoryStream ms = new MemoryStream())
                {
                    img.Save(ms, imageCodec, encoderParams);
                    // A re-encoded image that is not smaller is dropped, so no image grows: a 40
                    // KB picture that becomes 55 KB as JPEG keeps its original bytes.
                    if (data.Length > ms.Length)
                        shapes[i].ImageData.ImageBytes = ms.ToArray();
                }
                // With no images the loop body never runs, so this division is never reached with
                // zero.
                UpdateProgress((i + 1) * 90 / shapes.Length, "");
                CheckAbort();
            }

            doc.Save(input.target_path);
            UpdateProgress(100, "");
            return true;
        }
    }
}
