// Stand-in for Aspose.Slides: the members that cvtcore calls, on the Open XML SDK for pptx;
// .ppt and PDF go through LibreOffice. A new presentation starts from blank.pptx beside this
// library, which holds one empty slide.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt,
        Pptx,
        Pdf,
    }
}

namespace Aspose.Slides
{
    public enum FillType
    {
        NotDefined,
        NoFill,
        Solid,
        Gradient,
        Pattern,
        Picture,
        Group,
    }

    public enum SlideSizeScaleType
    {
        DoNotScale,
        EnsureFit,
        Maximize,
    }

    public interface IPresentationInfo
    {
        bool IsEncrypted { get; }
    }

    public class PresentationFactory : IPresentationInfo
    {
        public static PresentationFactory Instance { get; } = new PresentationFactory();

        public bool IsEncrypted { get; private set; }

        public IPresentationInfo GetPresentationInfo(string strPath)
        {
            return new PresentationFactory { IsEncrypted = Office.IsEncrypted(strPath) };
        }
    }

    public interface IPPImage
    {
        Image SystemImage { get; }
        byte[] BinaryData { get; }
        void ReplaceImage(Image image);
    }

    internal class PPImage : IPPImage
    {
        internal OpenXmlPart m_part;

        public byte[] BinaryData
        {
            get { return Office.ReadPart(m_part); }
        }

        public Image SystemImage
        {
            get { return Image.FromStream(new MemoryStream(BinaryData)); }
        }

        /// <summary>
        /// The picture's bytes become the image's, in the image's own format.
        /// </summary>
        public void ReplaceImage(Image image)
        {
            MemoryStream ms = new MemoryStream();
            image.Save(ms, image.RawFormat);
            ms.Position = 0;
            m_part.FeedData(ms);
        }
    }

    public class Picture
    {
        public IPPImage Image { get; internal set; }
    }

    public class PictureFillFormat
    {
        public Picture Picture { get; internal set; }
    }

    /// <summary>
    /// The fill of a shape's or a background's properties element.
    /// </summary>
    public class FillFormat
    {
        public FillType FillType { get; internal set; }
        public PictureFillFormat PictureFillFormat { get; internal set; }

        internal static FillFormat Read(OpenXmlElement props, OpenXmlPart part)
        {
            FillFormat fill = new FillFormat { FillType = FillType.NotDefined };
            OpenXmlElement child = props?.ChildElements.FirstOrDefault(e => e.LocalName.EndsWith("Fill"));
            // In this stub a grpFill child matches none of these cases and stays NotDefined, while
            // Aspose.Slides reports FillType.Group for a fill taken from the group.
            if (child is A.BlipFill && ((A.BlipFill)child).Blip?.Embed != null)
            {
                fill.FillType = FillType.Picture;
                OpenXmlPart imagePart = part.GetPartById(((A.BlipFill)child).Blip.Embed.Value);
                fill.PictureFillFormat = new PictureFillFormat { Picture = new Picture { Image = new PPImage { m_part = imagePart } } };
            }
            else if (child is A.NoFill)
                fill.FillType = FillType.NoFill;
            else if (child is A.SolidFill)
                fill.FillType = FillType.Solid;
            else if (child is A.GradientFill)
                fill.FillType = FillType.Gradient;
            else if (child is A.PatternFill)
                fill.FillType = FillType.Pattern;
            return fill;
        }
    }

    public class Background
    {
        public FillFormat FillFormat { get; internal set; }
    }

    public interface IShape
    {
        FillFormat FillFormat { get; }
    }

    public class Shape : IShape
    {
        public FillFormat FillFormat { get; internal set; }
    }

    public class AutoShape : Shape
    {
    }

    public interface IPictureFrame : IShape
    {
    }

    public class PictureFrame : Shape, IPictureFrame
    {
    }

    public interface ISlide
    {
    }

    /// <summary>
    /// A slide or a layout: its background and shapes.
    /// </summary>
    public class BaseSlide
    {
        internal OpenXmlPart m_part;

        private P.CommonSlideData CommonSlideData
        {
            get { return m_part.RootElement.GetFirstChild<P.CommonSlideData>(); }
        }

        public Background Background
        {
            get
            {
                P.BackgroundProperties props = CommonSlideData.Background?.BackgroundProperties;
                return new Background { FillFormat = FillFormat.Read(props, m_part) };
            }
        }

        public IEnumerable<IShape> Shapes
        {
            get
            {
                foreach (OpenXmlElement e in CommonSlideData.ShapeTree.ChildElements)
                {
                    OpenXmlElement props = e.ChildElements.FirstOrDefault(c => c.LocalName == "spPr");
                    // Groups, connectors and graphic frames all come back here as a plain Shape,
                    // and a group's members are not listed. Aspose.Slides gives them their own
                    // types, such as GroupShape, Connector and Table.
                    Shape shape = e is P.Shape ? new AutoShape() : e is P.Picture ? new PictureFrame() : new Shape();
                    shape.FillFormat = FillFormat.Read(props, m_part);
                    yield return shape;
                }
            }
        }
    }

    public class LayoutSlide : BaseSlide
    {
    }

    public class Slide : BaseSlide, ISlide
    {
        public LayoutSlide LayoutSlide
        {
            get { return new LayoutSlide { m_part = ((SlidePart)m_part).SlideLayoutPart }; }
        }
    }

    public class SlideSize
    {
        internal PresentationPart m_part;

        public SizeF Size
        {
            get
            {
                P.SlideSize size = m_part.Presentation.SlideSize;
                return new SizeF(size.Cx.Value / 12700f, size.Cy.Value / 12700f);
            }
        }

        /// <summary>
        /// Sets the size in points; the slides' content keeps its place.
        /// </summary>
        public void SetSize(float fWidth, float fHeight, SlideSizeScaleType scale)
        {
            // The scale argument is ignored in this stub: only the size changes and no shape is
            // moved or resized. Aspose.Slides instead rescales the slides' content for EnsureFit
            // and Maximize.
            P.SlideSize size = m_part.Presentation.SlideSize;
            size.Cx = (int)Math.Round(fWidth * 12700);
            size.Cy = (int)Math.Round(fHeight * 12700);
            size.Type = null;
        }
    }

    public class SlideCollection : IEnumerable<ISlide>
    {
        internal PresentationPart m_part;

        private List<P.SlideId> SlideIds
        {
            get { return m_part.Presentation.SlideIdList.Elements<P.SlideId>().ToList(); }
        }

        public int Count
        {
            get { return SlideIds.Count; }
        }

        public ISlide this[int nIndex]
        {
            get { return new Slide { m_part = m_part.GetPartById(SlideIds[nIndex].RelationshipId) }; }
        }

        public void RemoveAt(int nIndex)
        {
            P.SlideId id = SlideIds[nIndex];
            OpenXmlPart part = m_part.GetPartById(id.RelationshipId);
            id.Remove();
            m_part.DeletePart(part);
        }

        public void AddClone(ISlide slide)
        {
            InsertClone(Count, slide);
        }

        /// <summary>
        /// Copies the slide with its layout, master, theme and pictures into this presentation.
        /// </summary>
        public void InsertClone(int nIndex, ISlide slide)
        {
            SlidePart source = (SlidePart)((Slide)slide).m_part;
            SlidePart part = m_part.AddPart(source);
            if (part.NotesSlidePart != null)
                part.DeletePart(part.NotesSlidePart);

            P.Presentation presentation = m_part.Presentation;
            SlideMasterPart master = part.SlideLayoutPart.SlideMasterPart;
            presentation.SlideMasterIdList.AppendChild(new P.SlideMasterId { RelationshipId = m_part.CreateRelationshipToPart(master) });
            // Master and layout ids must be unique across the presentation, from 2^31 on.
            uint nId = 2147483648;
            foreach (P.SlideMasterId masterId in presentation.SlideMasterIdList.Elements<P.SlideMasterId>())
            {
                masterId.Id = nId++;
                SlideMasterPart masterPart = (SlideMasterPart)m_part.GetPartById(masterId.RelationshipId);
                foreach (P.SlideLayoutId layoutId in masterPart.SlideMaster.SlideLayoutIdList.Elements<P.SlideLayoutId>())
                {
                    layoutId.Id = nId++;
                }
            }

            List<P.SlideId> ids = SlideIds;
            P.SlideId slideId = new P.SlideId { Id = ids.Count == 0 ? 256 : ids.Max(s => s.Id.Value) + 1, RelationshipId = m_part.GetIdOfPart(part) };
            if (nIndex < ids.Count)
                ids[nIndex].InsertBeforeSelf(slideId);
            else
                presentation.SlideIdList.AppendChild(slideId);
        }

        public IEnumerator<ISlide> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Presentation : IDisposable
    {
        private MemoryStream m_stream;
        private PresentationDocument m_pkg;

        public Presentation() : this(Path.Combine(Path.GetDirectoryName(typeof(Presentation).Assembly.Location), "blank.pptx"))
        {
        }

        /// <summary>
        /// A .pptx is read as it is; any other file is converted to pptx by LibreOffice first.
        /// </summary>
        public Presentation(string strPath)
        {
            if (Path.GetExtension(strPath).ToLower() != ".pptx")
            {
                strPath = Office.ConvertToTemp(strPath, "pptx");
            }
            byte[] data = File.ReadAllBytes(strPath);
            m_stream = new MemoryStream();
            m_stream.Write(data, 0, data.Length);
            m_pkg = PresentationDocument.Open(m_stream, true);
            Slides = new SlideCollection { m_part = m_pkg.PresentationPart };
            SlideSize = new SlideSize { m_part = m_pkg.PresentationPart };
        }

        public SlideCollection Slides { get; private set; }

        public SlideSize SlideSize { get; private set; }

        /// <summary>
        /// Every picture of the presentation's slides, layouts and masters, once each.
        /// </summary>
        public IList<IPPImage> Images
        {
            get
            {
                Dictionary<Uri, OpenXmlPart> images = new Dictionary<Uri, OpenXmlPart>();
                Stack<OpenXmlPart> parts = new Stack<OpenXmlPart>(new[] { (OpenXmlPart)m_pkg.PresentationPart });
                HashSet<Uri> seen = new HashSet<Uri>();
                while (parts.Count > 0)
                {
                    OpenXmlPart part = parts.Pop();
                    if (!seen.Add(part.Uri))
                        continue;
                    if (part is ImagePart)
                        images[part.Uri] = part;
                    foreach (IdPartPair pair in part.Parts)
                        parts.Push(pair.OpenXmlPart);
                }
                return images.Values.Select(p => (IPPImage)new PPImage { m_part = p }).ToList();
            }
        }

        public void Save(string strPath, Export.SaveFormat format)
        {
            m_pkg.Save();
            if (format == Export.SaveFormat.Pptx)
            {
                File.WriteAllBytes(strPath, m_stream.ToArray());
                return;
            }
            string strPptx = Office.TempPath(".pptx");
            File.WriteAllBytes(strPptx, m_stream.ToArray());
            Office.Convert(strPptx, format == Export.SaveFormat.Pdf ? "pdf" : "ppt", null, strPath);
        }

        public void Dispose()
        {
            m_pkg.Dispose();
            m_stream.Dispose();
        }
    }
}
