/*
 * Recompresses the JPEG, PNG and DIB pictures embedded in a workbook and saves the result to a
 * target path. compress_type picks one quality level. Each picture is decoded with System.Drawing
 * and re-encoded with the encoder for its own format, and the new bytes replace the old only when
 * smaller. Progress advances and abort is checked once per worksheet. Any exception leaves the
 * workbook unsaved and returns its message as the error. The output is xlsx when the target
 * extension is .xlsx and the older binary Excel format otherwise.
 */
using System;
using System.Linq;
using System.Text;
using Aspose.Cells;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol.Operate;
using System.Drawing.Imaging;
using System.Drawing;
using Aspose.Cells.Drawing;
using System.IO;

namespace Pdfcore.Src.Operate.Excel
{
    internal class KCompressExcel : KOperateWorkBase
    {
        public KCompressExcel(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            bool bok = false;

            KCompressInput compress_input = KCompressInput.Parse(json);
            if (compress_input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0);
            CheckAbort();

            try
            {

                // compress_type 1 gives quality 75, 3 gives 25, and any other value, including 2,
                // gives 50.
                long quality = 50;
                if (compress_input.compress_type == 1)
                    quality = 75;
                else if (compress_input.compress_type == 3)
                    quality = 25;
                // Encoders are looked up once for all pictures; GetEncoder returns null for a
                // format with no installed encoder.
                ImageCodecInfo jpgEncoder = GetEncoder(ImageFormat.Jpeg);
                ImageCodecInfo pngEncoder = GetEncoder(ImageFormat.Png);
                ImageCodecInfo bmpEncoder = GetEncoder(ImageFormat.Bmp);
                System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                // The same quality parameter is also passed to the PNG and BMP encoders.
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, quality);
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                // Set before any work is done; an exception after this point clears it, and the
                // workbook is not saved.
                bok = true;
                Workbook wb = new Workbook(compress_input.source_path);

                int nCount = 0;
                int nTotal = wb.Worksheets.Count;

                foreach (Worksheet ws in wb.Worksheets)
                {
                    foreach (Picture picture in ws.Pictures)
                    {
                        if (picture.ImageType == Aspose.Cells.Drawing.ImageType.Jpeg)
                        {
                            MemoryStream msSource = new MemoryStream(picture.Data);
                            Image imgPhoto = Image.FromStream(msSource);
                            MemoryStream msCompressed = new MemoryStream();
                            imgPhoto.Save(msCompressed, jpgEncoder, myEncoderParameters);
                            // Only a strictly smaller result replaces the picture, so no picture
                            // grows; for example a 200 KB source re-encoded to 230 KB keeps its
                            // original bytes.
                            if (picture.Data.Length > msCompressed.Length)
                                picture.Data = msCompressed.ToArray();
                            imgPhoto.Dispose();
                            msSource.Dispose();
                            msCompressed.Dispose();
                        }
                        else if (picture.ImageType == Aspose.Cells.Drawing.ImageType.Png)
                        {
                            MemoryStream msSource = new MemoryStream(picture.Data);
                            Image imgPhoto = Image.FromStream(msSource);
                            MemoryStream msCompressed = new MemoryStream();
                            imgPhoto.Save(msCompressed, pngEncoder, myEncoderParameters);
                            if (picture.Data.Length > msCompressed.Length)
                                picture.Data = msCompressed.ToArray();
                            imgPhoto.Dispose();
                            msSource.Dispose();
                            msCompressed.Dispose();
                        }
                        else if (picture.ImageType == Aspose.Cells.Drawing.ImageType.Dib)
                        {
                            MemoryStream msSource = new MemoryStream(picture.Data);
                            Image imgPhoto = Image.FromStream(msSource);
                            MemoryStream msCompressed = new MemoryStream();
                            imgPhoto.Save(msCompressed, bmpEncoder, myEncoderParameters);
                            if (picture.Data.Length > msCompressed.Length)
                                picture.Data = msCompressed.ToArray();
                            imgPhoto.Dispose();
                            msSource.Dispose();
                            msCompressed.Dispose();
                        }
                    }
                    // Advances once per worksheet; with 4 sheets progress goes 25, 50, 75, 100,
                    // and with no sheets the loop never runs, so there is no division.
                    UpdateProgress(((nCount + 1) * 100 / nTotal));
                    CheckAbort();
                    nCount++;
                }

                if (bok)
                {
                    SaveFormat format = SaveFormat.Excel97To2003;
                    // Lower-cased so ".XLSX" also matches; every other extension, including .xlsm,
                    // is saved as Excel97To2003.
                    string extension = Path.GetExtension(compress_input.target_path).ToLower();
                    if (extension == ".xlsx")
                    {
                        format = SaveFormat.Xlsx;
                    }
                    wb.Save(compress_input.target_path, format);
                    UpdateProgress(100);
                }
            }
            catch (Exception e)
            {
                strError = e.Message;
                bok = false;
            }

            return bok;
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Matched by the format's Guid; null is returned when no encoder matches.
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
