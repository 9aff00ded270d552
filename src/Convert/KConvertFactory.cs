/*
 * Chooses the object that performs a conversion command: the five PDF-to-image commands and the
 * four image-to-PDF commands go to KPdfNative with the matching native code, and all other
 * commands go to KOfficeConvert.
 */
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Convert
{
    class KConvertFactory
    {
        /// <summary>
        /// Images go through the native converter; every other conversion through the office
        /// libraries.
        /// </summary>
        public static IPdfWork Create(IDispatcher dispatcher, KCommandType cmd)
        {
            IPdfWork work = null;

            switch (cmd)
            {
                case KCommandType.pdf_to_jpg:
                case KCommandType.pdf_to_png:
                case KCommandType.pdf_to_bmp:
                case KCommandType.pdf_to_tif:
                case KCommandType.pdf_to_gif:
                    work = new KPdfNative(dispatcher, fpconvert.PDF.CODE_PDF_TO_IMAGE);
                    break;
                case KCommandType.jpg_to_pdf:
                case KCommandType.png_to_pdf:
                case KCommandType.bmp_to_pdf:
                case KCommandType.tif_to_pdf:
                    work = new KPdfNative(dispatcher, fpconvert.PDF.CODE_IMAGE_TO_PDF);
                    break;
                // Commands that are not conversions also land here, and KOfficeConvert then fails
                // them with "no impliment.".
                default:
                    work = new KOfficeConvert(dispatcher);
                    break;
            }

            return work;
        }
    }
}
