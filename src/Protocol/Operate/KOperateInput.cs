/*
 * Gives every operate input type one Parse, inherited through the self-referencing generic so that
 * KCompressInput.Parse returns a KCompressInput. Json.NET maps the JSON keys onto public fields.
 * Keys with no matching field are ignored, and missing keys leave a field at its initializer, such
 * as an empty pages list. Each derived class only declares the fields its command reads.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using System;
using System.Collections.Generic;

namespace Pdfcore.Src.Protocol.Operate
{
    /// <summary>
    /// Base of the operate inputs: Parse fills the fields named like the JSON keys, and logs and
    /// returns null when the JSON does not fit.
    /// </summary>
    class KOperateInput<T> where T : KOperateInput<T>
    {
        /// <summary>
        /// Set from the JSON "cmd" name; KOfficeConvert switches on it.
        /// </summary>
        public KCommandType cmd = KCommandType.none;

        public static T Parse(JObject json)
        {
            try
            {
                // A value of the wrong type, such as text in an int field or an unknown cmd name,
                // throws and ends in the null return.
                return json.ToObject<T>();
            }
            catch (Exception e)
            {
                KLog.WriteLog(e.ToString());
            }

            return null;
        }
    }

    /// <summary>
    /// KCompressWord maps compress_type to a JPEG quality and reads source_path and target_path.
    /// </summary>
    class KCompressInput : KOperateInput<KCompressInput>
    {
        public string source_path;
        public string target_path;
        public string password;
        // 1, 2 or 3: from the lightest to the strongest compression.
        public int compress_type;
    }

    class KPdfExtractPageInput : KOperateInput<KPdfExtractPageInput>
    {
        public string source_path;
        public string target_path;
        public string password;
        /// <summary>
        /// Page numbers are 1-based; the Word extractor subtracts 1 before use, and their order is
        /// the output order.
        /// </summary>
        public List<int> pages = new List<int>();
    }

    class KMergeInput : KOperateInput<KMergeInput>
    {
        /// <summary>
        /// KWordMerge opens files[0] as the base and appends the rest in list order, reading only
        /// each entry's path.
        /// </summary>
        public List<KFilePointer> files = new List<KFilePointer>();
        public string target_path;
    }

    class KPdfSplitInput : KOperateInput<KPdfSplitInput>
    {
        public string source_path;
        public string target_dir;
        public string password;
        public List<int> pages = new List<int>();
    }

    class KPdfExtractImageInput : KOperateInput<KPdfExtractImageInput>
    {
        public string source_path;
        public string target_dir;
        public string password;
        public List<int> pages = new List<int>();
    }

    class KPdfDeletePageInput : KOperateInput<KPdfDeletePageInput>
    {
        public string source_path;
        public string target_path;
        public string password;
        public List<int> pages = new List<int>();
    }

    class KPdfEncryptInput : KOperateInput<KPdfEncryptInput>
    {
        public string source_path;
        public string target_path;
        public string password;
    }

    class KPdfDecryptInput : KOperateInput<KPdfDecryptInput>
    {
        public string source_path;
        public string target_path;
        public string password;
    }

    class KPdfAddWaterMarkInput : KOperateInput<KPdfAddWaterMarkInput>
    {
        public string source_path;
        public string target_path;
        public string password;
        public List<int> pages = new List<int>();
        // 0: image, 1: text.
        public int watermark_type;
        public string image_watermark_path = "";
        public string watermark_text = "";
        public int is_orgin_size;
        // Percent of the page width that an image watermark takes when is_orgin_size is 0.
        public double size_scale;
        public int multi_line;
        // 1: simsun, 2: kaiti, 3: Microsoft Yahei, 4: arial.
        public int font;
        public float font_size;
        public int font_color_a;
        public int font_color_r;
        public int font_color_g;
        public int font_color_b;
        public double opacity;
        public double rotate;
        public int is_background;
        // 1: top, 2: middle, 3: bottom.
        public int vertical_alignment;
        // 1: left, 2: center, 3: right.
        public int horizontal_alignment;
        public int preview_width;
    }
}
