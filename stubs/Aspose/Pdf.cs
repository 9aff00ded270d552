// Stand-in for Aspose.Pdf: the members that cvtcore calls, handing the work on to PDFsharp
// (open, pages, encryption, stamps, save), PdfPig (text and images), poppler's pdftoppm
// (rendering), the Open XML SDK (PDF to Word; .doc through LibreOffice), LibreOffice (PDF to
// PowerPoint) and NPOI (PDF to Excel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Pdf.Optimization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using PdfSharp.Pdf;
using Pig = UglyToad.PdfPig;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Pdf
{
    public enum Permissions
    {
        PrintDocument = 4,
        ModifyContent = 8,
        ExtractContent = 16,
        ModifyTextAnnotations = 32,
        FillForm = 256,
        AssembleDocument = 1024,
        PrintingQuality = 2048,
    }

    public enum CryptoAlgorithm
    {
        AESx128,
    }

    public enum SaveFormat
    {
        Doc,
        DocX,
        Pptx,
        Excel,
        Xlsx,
    }

    public enum Rotation
    {
        None,
        on90,
        on180,
        on270,
    }

    public enum VerticalAlignment
    {
        None,
        Top,
        Center,
        Bottom,
    }

    public enum HorizontalAlignment
    {
        None,
        Left,
        Center,
        Right,
    }

    public class Document : IDisposable
    {
        internal PdfDocument m_doc;
        internal string m_strPassword;
        private PdfDocument m_importDoc;
        private Pig.PdfDocument m_pigDoc;

        public Document()
        {
            m_doc = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string strPath) : this(strPath, null)
        {
        }

        public Document(string strPath, string strPassword)
        {
            m_strPassword = strPassword ?? "";
            byte[] data = File.ReadAllBytes(strPath);
            m_doc = PdfReader.Open(new MemoryStream(data), m_strPassword, PdfDocumentOpenMode.Modify);
            IsEncrypted = Facades.PdfFileInfo.HasEncrypt(data);
            Pages = new PageCollection(this);
        }

        public PageCollection Pages { get; private set; }

        public bool IsEncrypted { get; private set; }

        public void Encrypt(string strUserPassword, string strOwnerPassword, Permissions permissions, CryptoAlgorithm algorithm)
        {
            m_strPassword = strUserPassword;
            Changed();
            m_doc.SecurityHandler.SetEncryption(PdfDefaultEncryption.V4UsingAES);
            PdfSecuritySettings settings = m_doc.SecuritySettings;
            settings.UserPassword = strUserPassword;
            settings.OwnerPassword = strOwnerPassword;
            settings.PermitPrint = permissions.HasFlag(Permissions.PrintDocument);
            settings.PermitModifyDocument = permissions.HasFlag(Permissions.ModifyContent);
            settings.PermitExtractContent = permissions.HasFlag(Permissions.ExtractContent);
            settings.PermitAnnotations = permissions.HasFlag(Permissions.ModifyTextAnnotations);
            settings.PermitFormsFill = permissions.HasFlag(Permissions.FillForm);
            settings.PermitAssembleDocument = permissions.HasFlag(Permissions.AssembleDocument);
            settings.PermitFullQualityPrint = permissions.HasFlag(Permissions.PrintingQuality);
        }

        public void Decrypt()
        {
            Changed();
            m_doc.SecurityHandler.SetEncryption(PdfDefaultEncryption.None);
        }

        public void Save(string strPath)
        {
            File.WriteAllBytes(strPath, GetBytes());
        }

        public void Save(string strPath, SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Excel:
                case SaveFormat.Xlsx:
                    SaveAsWorkbook(strPath, format == SaveFormat.Xlsx);
                    break;
                case SaveFormat.DocX:
                    SaveAsWordDocument(strPath);
                    break;
                case SaveFormat.Doc:
                    string strDocx = Office.TempPath(".docx");
                    SaveAsWordDocument(strDocx);
                    Office.Convert(strDocx, "doc:MS Word 97", null, strPath);
                    break;
                default:
                    // Any other format, Pptx among them, goes through LibreOffice's PDF import,
                    // and this path first calls Decrypt on this Document itself, so later saves of
                    // it are unencrypted too. Aspose's conversion leaves the document's own
                    // security settings as they were.
                    string strPdf = Office.TempPath(".pdf");
                    Decrypt();
                    Save(strPdf);
                    Office.Convert(strPdf, "pptx", "impress_pdf_import", strPath);
                    break;
            }
        }

        /// <summary>
        /// One sheet a page, one row a text line.
        /// </summary>
        private void SaveAsWorkbook(string strPath, bool bXlsx)
        {
            // All the text lands in the first column as plain strings, with no table detection.
            // Aspose's Excel export lays the content it recognises out across rows and columns.
            NPOI.SS.UserModel.IWorkbook wb = bXlsx ? (NPOI.SS.UserModel.IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
            for (int i = 1; i <= Pages.Count; i++)
            {
                NPOI.SS.UserModel.ISheet sheet = wb.CreateSheet("Page" + i);
                string[] lines = GetLines(i);
                for (int r = 0; r < lines.Length; r++)
                {
                    sheet.CreateRow(r).CreateCell(0).SetCellValue(lines[r]);
                }
            }
            using (FileStream fs = File.Create(strPath))
            {
                wb.Write(fs);
            }
        }

        /// <summary>
        /// One Word page a page, one paragraph a text line, the pages ended by page breaks.
        /// </summary>
        private void SaveAsWordDocument(string strPath)
        {
            // Only the extracted text lines are carried over: images, fonts, positions and tables
            // are dropped. Aspose's Word export rebuilds the page layout and keeps the images.
            W.Body body = new W.Body();
            for (int i = 1; i <= Pages.Count; i++)
            {
                foreach (string strLine in GetLines(i))
                {
                    body.AppendChild(new W.Paragraph(new W.Run(new W.Text(strLine) { Space = SpaceProcessingModeValues.Preserve })));
                }
                if (i < Pages.Count)
                {
                    body.AppendChild(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                }
            }
            using (WordprocessingDocument pkg = WordprocessingDocument.Create(strPath, WordprocessingDocumentType.Document))
            {
                pkg.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        private string[] GetLines(int nPage)
        {
            return Pages[nPage].GetText().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.TrimEnd('\r')).ToArray();
        }

        public void OptimizeResources(OptimizationOptions options)
        {
            Changed();
            m_doc.Options.CompressContentStreams = true;
            m_doc.Options.NoCompression = false;
            ImageCompressionOptions image = options.ImageCompressionOptions;
            if (!image.CompressImages)
            {
                return;
            }

            foreach (PdfPage page in m_doc.Pages)
            {
                PdfDictionary xobjects = page.Resources.Elements.GetDictionary("/XObject");
                if (xobjects == null)
                {
                    continue;
                }
                foreach (PdfItem item in xobjects.Elements.Values)
                {
                    PdfDictionary xobject = (item as PdfReference)?.Value as PdfDictionary;
                    if (xobject != null && xobject.Elements.GetName("/Subtype") == "/Image" && xobject.Elements.GetName("/Filter") == "/DCTDecode")
                    {
                        RecompressJpeg(xobject, page.Width.Point, image);
                    }
                }
            }
        }

        /// <summary>
        /// Re-encodes a JPEG image at the quality, scaled down to MaxResolution when the image is
        /// taken to span the page width; the new bytes are kept only when smaller.
        /// </summary>
        private static void RecompressJpeg(PdfDictionary xobject, double dPageWidth, ImageCompressionOptions options)
        {
            byte[] data = xobject.Stream.Value;
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                double dScale = 1.0;
                double dDpi = img.Width / (dPageWidth / 72.0);
                if (options.ResizeImages && options.MaxResolution > 0 && dDpi > options.MaxResolution)
                {
                    dScale = options.MaxResolution / dDpi;
                }
                int nWidth = Math.Max(1, (int)(img.Width * dScale));
                int nHeight = Math.Max(1, (int)(img.Height * dScale));
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(img, nWidth, nHeight))
                {
                    byte[] encoded = Office.EncodeJpeg(bmp, options.ImageQuality);
                    if (encoded.Length < data.Length)
                    {
                        xobject.Stream.Value = encoded;
                        xobject.Elements.SetInteger("/Width", nWidth);
                        xobject.Elements.SetInteger("/Height", nHeight);
                        xobject.Elements.SetName("/ColorSpace", "/DeviceRGB");
                        xobject.Elements.SetInteger("/BitsPerComponent", 8);
                        xobject.Elements.Remove("/DecodeParms");
                        xobject.Elements.Remove("/Decode");
                    }
                }
            }
        }

        /// <summary>
        /// PDFsharp saves a document only once, so it is opened again from what was saved.
        /// </summary>
        internal byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            m_doc.Save(ms, false);
            byte[] data = ms.ToArray();
            m_doc = PdfReader.Open(new MemoryStream(data), m_strPassword, PdfDocumentOpenMode.Modify);
            return data;
        }

        /// <summary>
        /// PDFsharp imports pages only from a document opened for import, so one is opened from
        /// this document's current bytes.
        /// </summary>
        internal PdfDocument GetImportDocument()
        {
            if (m_importDoc == null)
            {
                m_importDoc = PdfReader.Open(new MemoryStream(GetBytes()), m_strPassword, PdfDocumentOpenMode.Import);
            }
            return m_importDoc;
        }

        /// <summary>
        /// Read once for all the pages, until the document changes.
        /// </summary>
        internal Pig.PdfDocument OpenPig()
        {
            if (m_pigDoc == null)
            {
                m_pigDoc = Pig.PdfDocument.Open(GetBytes(), new Pig.ParsingOptions { Password = m_strPassword ?? "" });
            }
            return m_pigDoc;
        }

        public void Dispose()
        {
            m_pigDoc?.Dispose();
            m_importDoc?.Dispose();
            m_doc.Dispose();
        }

        /// <summary>
        /// Forgets the copies read from the document's earlier state.
        /// </summary>
        internal void Changed()
        {
            m_importDoc = null;
            m_pigDoc = null;
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private Document m_owner;

        internal PageCollection(Document owner)
        {
            m_owner = owner;
        }

        public int Count
        {
            get { return m_owner.m_doc.PageCount; }
        }

        /// <summary>
        /// Pages are numbered from 1.
        /// </summary>
        public Page this[int nIndex]
        {
            get
            {
                if (nIndex < 1 || nIndex > Count)
                {
                    throw new IndexOutOfRangeException("Invalid index: index should be in the range [1..n] where n equals to the pages count.");
                }
                return new Page(m_owner, nIndex);
            }
        }

        public void Add(Page page)
        {
            m_owner.Changed();
            m_owner.m_doc.AddPage(page.m_owner.GetImportDocument().Pages[page.m_nIndex - 1]);
        }

        public void Add(PageCollection pages)
        {
            foreach (Page page in pages)
            {
                Add(page);
            }
        }

        public void Delete(int nIndex)
        {
            m_owner.Changed();
            m_owner.m_doc.Pages.RemoveAt(this[nIndex].m_nIndex - 1);
        }

        public IEnumerator<Page> GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PageInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Rectangle
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Page
    {
        internal Document m_owner;
        internal int m_nIndex;

        internal Page(Document owner, int nIndex)
        {
            m_owner = owner;
            m_nIndex = nIndex;
        }

        internal PdfPage PdfPage
        {
            get { return m_owner.m_doc.Pages[m_nIndex - 1]; }
        }

        public PageInfo PageInfo
        {
            get { return new PageInfo { Width = PdfPage.Width.Point, Height = PdfPage.Height.Point }; }
        }

        public Rectangle MediaBox
        {
            get { return new Rectangle { Width = PdfPage.MediaBox.Width, Height = PdfPage.MediaBox.Height }; }
        }

        public Rotation Rotate
        {
            get { return (Rotation)((PdfPage.Rotate % 360 + 360) % 360 / 90); }
        }

        public Resources Resources
        {
            get
            {
                XImageCollection images = new XImageCollection();
                foreach (Pig.Content.IPdfImage image in m_owner.OpenPig().GetPage(m_nIndex).GetImages())
                {
                    images.Add(new XImage(image));
                }
                return new Resources { Images = images };
            }
        }

        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = GetText();
        }

        internal string GetText()
        {
            return Pig.DocumentLayoutAnalysis.TextExtractor.ContentOrderTextExtractor.GetText(m_owner.OpenPig().GetPage(m_nIndex));
        }

        public void AddStamp(Stamp stamp)
        {
            m_owner.Changed();
            XGraphicsPdfPageOptions options = stamp.Background ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append;
            using (XGraphics gfx = XGraphics.FromPdfPage(PdfPage, options))
            {
                stamp.Draw(gfx);
            }
        }

        /// <summary>
        /// Renders the page at 150 dpi with pdftoppm.
        /// </summary>
        public MemoryStream ConvertToPNGMemoryStream()
        {
            string strPdf = Office.TempPath(".pdf");
            File.WriteAllBytes(strPdf, m_owner.GetBytes());
            string strPrefix = Office.TempPath("");
            string strArgs = string.Format("-png -r 150 -f {0} -l {0} -singlefile -upw \"{1}\" \"{2}\" \"{3}\"", m_nIndex, m_owner.m_strPassword, strPdf, strPrefix);
            Office.Run("pdftoppm", strArgs);
            return new MemoryStream(File.ReadAllBytes(strPrefix + ".png"));
        }
    }

    public class Resources
    {
        public XImageCollection Images { get; internal set; }
    }

    /// <summary>
    /// Images are numbered from 1.
    /// </summary>
    public class XImageCollection
    {
        private List<XImage> m_images = new List<XImage>();

        internal void Add(XImage image)
        {
            m_images.Add(image);
        }

        public int Count
        {
            get { return m_images.Count; }
        }

        public XImage this[int nIndex]
        {
            get { return m_images[nIndex - 1]; }
        }
    }

    public class XImage
    {
        private byte[] m_data;

        internal XImage(Pig.Content.IPdfImage image)
        {
            byte[] png;
            // JPEG data is kept as it is; everything else is decoded to PNG by PdfPig.
            if (image.TryGetPng(out png))
                m_data = png;
            else
                m_data = image.RawBytes.ToArray();
        }

        public void Save(Stream stream, System.Drawing.Imaging.ImageFormat format)
        {
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(m_data)))
            {
                img.Save(stream, format);
            }
        }
    }

    public class Color
    {
        internal int m_nA, m_nR, m_nG, m_nB;

        public static Color FromArgb(int a, int r, int g, int b)
        {
            return new Color { m_nA = a, m_nR = r, m_nG = g, m_nB = b };
        }
    }

    public class TextState
    {
        public Text.Font Font { get; set; }
        public float FontSize { get; set; } = 14;
        public Color ForegroundColor { get; set; } = Color.FromArgb(255, 0, 0, 0);
    }

    public abstract class Stamp
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public double Opacity { get; set; } = 1.0;
        public double RotateAngle { get; set; }
        public bool Background { get; set; }

        internal abstract XSize Measure(XGraphics gfx);

        internal abstract void DrawAt(XGraphics gfx, XRect rect);

        /// <summary>
        /// Places the stamp by its alignment and turns it about its centre, counter-clockwise.
        /// </summary>
        internal void Draw(XGraphics gfx)
        {
            XSize size = Measure(gfx);
            double x = (gfx.PageSize.Width - size.Width) / 2;
            double y = (gfx.PageSize.Height - size.Height) / 2;
            if (HorizontalAlignment == HorizontalAlignment.Left)
                x = 0;
            else if (HorizontalAlignment == HorizontalAlignment.Right)
                x = gfx.PageSize.Width - size.Width;
            if (VerticalAlignment == VerticalAlignment.Top)
                y = 0;
            else if (VerticalAlignment == VerticalAlignment.Bottom)
                y = gfx.PageSize.Height - size.Height;

            XGraphicsState state = gfx.Save();
            gfx.RotateAtTransform(-RotateAngle, new XPoint(x + size.Width / 2, y + size.Height / 2));
            DrawAt(gfx, new XRect(x, y, size.Width, size.Height));
            gfx.Restore(state);
        }
    }

    public class TextStamp : Stamp
    {
        private string m_strText;

        public TextStamp(string strText)
        {
            m_strText = strText;
            TextState = new TextState();
        }

        public TextState TextState { get; private set; }

        private XFont GetFont()
        {
            Text.FontRepository.UseResolver();
            string strName = TextState.Font != null ? TextState.Font.FontName : Text.FontRepository.DefaultFontName;
            return new XFont(strName, TextState.FontSize);
        }

        internal override XSize Measure(XGraphics gfx)
        {
            return m_strText.Length == 0 ? new XSize(0, 0) : gfx.MeasureString(m_strText, GetFont());
        }

        internal override void DrawAt(XGraphics gfx, XRect rect)
        {
            if (m_strText.Length == 0)
                return;
            Color c = TextState.ForegroundColor;
            int nAlpha = (int)Math.Round(c.m_nA * Math.Max(0.0, Math.Min(1.0, Opacity)));
            XBrush brush = new XSolidBrush(XColor.FromArgb(nAlpha, c.m_nR, c.m_nG, c.m_nB));
            gfx.DrawString(m_strText, GetFont(), brush, rect, XStringFormats.Center);
        }
    }

    public class ImageStamp : Stamp
    {
        private string m_strPath;

        public ImageStamp(string strPath)
        {
            m_strPath = strPath;
        }

        /// <summary>
        /// A stamp whose Width and Height are left at 0 is drawn at zero size here, unlike Aspose,
        /// which then uses the picture's own size.
        /// </summary>
        internal override XSize Measure(XGraphics gfx)
        {
            return new XSize(Width, Height);
        }

        /// <summary>
        /// The picture is drawn as a PNG whose alpha is scaled by the opacity.
        /// </summary>
        internal override void DrawAt(XGraphics gfx, XRect rect)
        {
            using (System.Drawing.Bitmap src = new System.Drawing.Bitmap(m_strPath))
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(src.Width, src.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix();
                    matrix.Matrix33 = (float)Math.Max(0.0, Math.Min(1.0, Opacity));
                    System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
                    attributes.SetColorMatrix(matrix);
                    g.DrawImage(src, new System.Drawing.Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
                }
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                gfx.DrawImage(PdfSharp.Drawing.XImage.FromStream(ms), rect);
            }
        }
    }
}

namespace Aspose.Pdf.Text
{
    public class Font
    {
        public string FontName { get; internal set; }
        internal string m_strPath;
    }

    /// <summary>
    /// Finds the TrueType fonts installed under /usr/share/fonts by file name, and serves them
    /// to PDFsharp.
    /// </summary>
    public class FontRepository : PdfSharp.Fonts.IFontResolver
    {
        internal const string DefaultFontName = "DejaVu Sans";
        private static Dictionary<string, string> s_fonts;

        public static void LoadFonts()
        {
            if (s_fonts != null)
                return;
            s_fonts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!Directory.Exists("/usr/share/fonts"))
                return;
            foreach (string strFile in Directory.GetFiles("/usr/share/fonts", "*.tt?", SearchOption.AllDirectories))
            {
                string strKey = Path.GetFileNameWithoutExtension(strFile).Replace("-", "").Replace(" ", "");
                if (!s_fonts.ContainsKey(strKey))
                    s_fonts[strKey] = strFile;
            }
        }

        public static Font FindFont(string strName, bool bIgnoreCase)
        {
            LoadFonts();
            string strPath;
            string strKey = strName.Replace(" ", "");
            if (!s_fonts.TryGetValue(strKey, out strPath) || (!bIgnoreCase && Path.GetFileNameWithoutExtension(strPath).Replace("-", "") != strKey))
            {
                // A missing font throws a plain Exception in this stub, where Aspose throws its
                // FontNotFoundException.
                throw new Exception("Font " + strName + " was not found");
            }
            return new Font { FontName = strName, m_strPath = strPath };
        }

        internal static void UseResolver()
        {
            LoadFonts();
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new FontRepository();
        }

        public PdfSharp.Fonts.FontResolverInfo ResolveTypeface(string strFamilyName, bool bBold, bool bItalic)
        {
            string strPath;
            if (!s_fonts.TryGetValue(strFamilyName.Replace(" ", ""), out strPath) && !s_fonts.TryGetValue("DejaVuSans", out strPath))
                strPath = s_fonts.Values.FirstOrDefault();
            return new PdfSharp.Fonts.FontResolverInfo(strPath);
        }

        public byte[] GetFont(string strFaceName)
        {
            return File.ReadAllBytes(strFaceName);
        }
    }

    public class TextAbsorber
    {
        public string Text { get; internal set; } = "";
    }
}

namespace Aspose.Pdf.Optimization
{
    public enum ImageEncoding
    {
        Unchanged,
    }

    public enum ImageCompressionVersion
    {
        Mixed,
    }

    public class ImageCompressionOptions
    {
        public bool CompressImages { get; set; }
        public int ImageQuality { get; set; } = 100;
        public ImageEncoding Encoding { get; set; }
        public ImageCompressionVersion Version { get; set; }
        public bool ResizeImages { get; set; }
        public int MaxResolution { get; set; }
    }

    /// <summary>
    /// PDFsharp writes only the objects that the document reaches, so the removal options need
    /// no work of their own; fonts are left as they are.
    /// </summary>
    public class OptimizationOptions
    {
        public bool RemoveUnusedObjects { get; set; }
        public bool RemoveUnusedStreams { get; set; }
        public bool LinkDuplcateStreams { get; set; }
        public bool AllowReusePageContent { get; set; }
        public bool SubsetFonts { get; set; }
        /// <summary>
        /// This flag is ignored here, like the other flags. Aspose strips private application data,
        /// such as PieceInfo, from the document when it is set.
        /// </summary>
        public bool RemovePrivateInfo { get; set; }
        public bool UnembedFonts { get; set; }
        public ImageCompressionOptions ImageCompressionOptions { get; } = new ImageCompressionOptions();
    }
}

namespace Aspose.Pdf.Facades
{
    /// <summary>
    /// Reads the file itself: it is encrypted when its trailer names an /Encrypt dictionary.
    /// </summary>
    public class PdfFileInfo : IDisposable
    {
        public PdfFileInfo(string strPath)
        {
            IsEncrypted = HasEncrypt(File.ReadAllBytes(strPath));
        }

        internal static bool HasEncrypt(byte[] data)
        {
            string strText = System.Text.Encoding.ASCII.GetString(data);
            return System.Text.RegularExpressions.Regex.IsMatch(strText, @"/Encrypt\s*\d+\s+\d+\s+R");
        }

        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// Nothing stays open: the file is read whole when the facade is made.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
