// Stand-in for Aspose.Words: the members that cvtcore calls, on the Open XML SDK for docx;
// .doc and .txt are opened, and .doc and PDF saved, through LibreOffice. The node model maps
// onto the body's XML, and a page break reads as "\f" in Run.Text. Pages are what the page
// breaks delimit: layout pagination is a renderer's work and is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum NodeType
    {
        Any,
        Document,
        Section,
        Body,
        Paragraph,
        Run,
        Shape,
    }

    public enum SaveFormat
    {
        Docx,
        Doc,
        Pdf,
    }

    public enum ImportFormatMode
    {
        UseDestinationStyles,
        KeepSourceFormatting,
    }

    public class FileFormatInfo
    {
        public bool IsEncrypted { get; internal set; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(string strPath)
        {
            return new FileFormatInfo { IsEncrypted = Office.IsEncrypted(strPath) };
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private List<Node> m_nodes;

        internal NodeCollection(IEnumerable<Node> nodes)
        {
            m_nodes = nodes.ToList();
        }

        public int Count
        {
            get { return m_nodes.Count; }
        }

        public Node this[int nIndex]
        {
            get { return m_nodes[nIndex]; }
        }

        public IEnumerator<Node> GetEnumerator()
        {
            return m_nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Node
    {
        internal OpenXmlElement m_element;
        internal Document m_doc;

        public virtual NodeType NodeType
        {
            get { return NodeType.Any; }
        }

        public CompositeNode ParentNode
        {
            // Each call wraps the parent anew. A body's parent comes back as a plain CompositeNode
            // around the document element, not as a Section or this Document as in Aspose.Words.
            get { return m_element.Parent == null ? null : (CompositeNode)Wrap(m_element.Parent, m_doc); }
        }

        internal static Node Wrap(OpenXmlElement element, Document doc)
        {
            Node node;
            if (element is W.Body)
                node = new Body();
            else if (element is W.Paragraph)
                node = new Paragraph();
            else if (element is W.Run)
                node = new Run();
            else if (element is W.Drawing)
                node = new Shape();
            else
                node = new CompositeNode();
            node.m_element = element;
            node.m_doc = doc;
            return node;
        }
    }

    public class CompositeNode : Node
    {
        /// <summary>
        /// Property elements (w:pPr, w:rPr, w:sectPr, ...) are not nodes.
        /// </summary>
        public virtual NodeCollection ChildNodes
        {
            get { return new NodeCollection(m_element.ChildElements.Where(e => !e.LocalName.EndsWith("Pr")).Select(e => Wrap(e, m_doc))); }
        }

        public Node FirstChild
        {
            get { return ChildNodes.FirstOrDefault(); }
        }

        public void RemoveChild(Node node)
        {
            node.m_element.Remove();
        }

        public NodeCollection GetChildNodes(NodeType type, bool bDeep)
        {
            IEnumerable<OpenXmlElement> elements = bDeep ? m_element.Descendants() : m_element.ChildElements;
            return new NodeCollection(elements.Select(e => Wrap(e, m_doc)).Where(n => type == NodeType.Any || n.NodeType == type));
        }
    }

    public class Section : CompositeNode
    {
        public override NodeType NodeType
        {
            get { return NodeType.Section; }
        }

        public override NodeCollection ChildNodes
        {
            get { return new NodeCollection(new[] { Wrap(m_element, m_doc) }); }
        }
    }

    public class Body : CompositeNode
    {
        public override NodeType NodeType
        {
            get { return NodeType.Body; }
        }
    }

    public class Paragraph : CompositeNode
    {
        public override NodeType NodeType
        {
            get { return NodeType.Paragraph; }
        }
    }

    public class Run : Node
    {
        public override NodeType NodeType
        {
            get { return NodeType.Run; }
        }

        public Paragraph ParentParagraph
        {
            get
            {
                W.Paragraph p = m_element.Ancestors<W.Paragraph>().FirstOrDefault();
                return p == null ? null : (Paragraph)Wrap(p, m_doc);
            }
        }

        public string Text
        {
            get
            {
                string strText = "";
                foreach (OpenXmlElement e in m_element.ChildElements)
                {
                    if (e is W.Text)
                        strText += e.InnerText;
                    else if (e is W.TabChar)
                        strText += "\t";
                    else if (e is W.Break)
                        strText += ((W.Break)e).Type?.Value == W.BreakValues.Page ? "\f" : "\v";
                }
                return strText;
            }
            set
            {
                foreach (OpenXmlElement e in m_element.ChildElements.Where(c => !(c is W.RunProperties)).ToList())
                {
                    e.Remove();
                }
                string[] parts = value.Split('\f');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i > 0)
                        m_element.AppendChild(new W.Break { Type = W.BreakValues.Page });
                    if (parts[i].Length > 0)
                        m_element.AppendChild(new W.Text(parts[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
        }
    }

    public class Shape : CompositeNode
    {
        public override NodeType NodeType
        {
            get { return NodeType.Shape; }
        }

        public bool HasImage
        {
            get { return m_element.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Any(b => b.Embed != null); }
        }

        public ImageData ImageData
        {
            get
            {
                string strId = m_element.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First().Embed.Value;
                return new ImageData { m_part = m_doc.m_pkg.MainDocumentPart.GetPartById(strId) };
            }
        }
    }

    public class ImageData
    {
        internal OpenXmlPart m_part;

        public byte[] ImageBytes
        {
            get { return Office.ReadPart(m_part); }
            set
            {
                m_part.FeedData(new MemoryStream(value));
            }
        }
    }

    public class Document : CompositeNode
    {
        private MemoryStream m_stream;
        internal WordprocessingDocument m_pkg;

        /// <summary>
        /// A .docx is read as it is; any other file is converted to docx by LibreOffice first.
        /// </summary>
        public Document(string strPath)
        {
            if (Path.GetExtension(strPath).ToLower() != ".docx")
            {
                strPath = Office.ConvertToTemp(strPath, "docx");
            }
            Open(File.ReadAllBytes(strPath));
        }

        private Document(byte[] data)
        {
            Open(data);
        }

        private void Open(byte[] data)
        {
            m_stream = new MemoryStream();
            m_stream.Write(data, 0, data.Length);
            m_pkg = WordprocessingDocument.Open(m_stream, true);
            m_element = m_pkg.MainDocumentPart.Document;
            m_doc = this;
        }

        private W.Body MainBody
        {
            get { return m_pkg.MainDocumentPart.Document.Body; }
        }

        public override NodeType NodeType
        {
            get { return NodeType.Document; }
        }

        public NodeCollection Sections
        {
            // This stub always gives one section spanning the whole body, however many section
            // breaks the body holds. Aspose.Words gives one Section for each of them.
            get { return new NodeCollection(new[] { new Section { m_element = MainBody, m_doc = this } }); }
        }

        public int PageCount
        {
            // A body with two explicit page breaks gives 3 here, however long its text runs. A
            // body with no break gives 1.
            get { return SplitPages().Count; }
        }

        /// <summary>
        /// The body's blocks, page by page; a paragraph with a page break inside is cut after
        /// the run that holds it, so the break stays at the end of its page.
        /// </summary>
        private List<List<OpenXmlElement>> SplitPages()
        {
            List<List<OpenXmlElement>> pages = new List<List<OpenXmlElement>> { new List<OpenXmlElement>() };
            foreach (OpenXmlElement child in MainBody.ChildElements)
            {
                if (child is W.SectionProperties)
                    continue;
                if (!(child is W.Paragraph) || !HasPageBreak(child))
                {
                    pages.Last().Add(child.CloneNode(true));
                    continue;
                }

                OpenXmlElement part = NewParagraphLike(child);
                foreach (OpenXmlElement c in child.ChildElements.Where(e => !(e is W.ParagraphProperties)))
                {
                    part.AppendChild(c.CloneNode(true));
                    if (HasPageBreak(c))
                    {
                        pages.Last().Add(part);
                        pages.Add(new List<OpenXmlElement>());
                        part = NewParagraphLike(child);
                    }
                }
                if (part.ChildElements.Any(e => !(e is W.ParagraphProperties)))
                    pages.Last().Add(part);
            }
            return pages;
        }

        private static bool HasPageBreak(OpenXmlElement element)
        {
            return element.Descendants<W.Break>().Any(b => b.Type?.Value == W.BreakValues.Page);
        }

        private static OpenXmlElement NewParagraphLike(OpenXmlElement paragraph)
        {
            W.Paragraph p = new W.Paragraph();
            W.ParagraphProperties props = ((W.Paragraph)paragraph).ParagraphProperties;
            if (props != null)
                p.AppendChild(props.CloneNode(true));
            return p;
        }

        /// <summary>
        /// A document of the nCount pages from the 0-based nIndex.
        /// </summary>
        public Document ExtractPages(int nIndex, int nCount)
        {
            List<List<OpenXmlElement>> pages = SplitPages();
            if (nIndex < 0 || nCount < 1 || nIndex + nCount > pages.Count)
            {
                throw new ArgumentOutOfRangeException("nIndex", "The page index is out of range.");
            }

            Document doc = new Document(GetBytes());
            W.Body body = doc.MainBody;
            foreach (OpenXmlElement child in body.ChildElements.Where(e => !(e is W.SectionProperties)).ToList())
            {
                child.Remove();
            }
            foreach (OpenXmlElement element in pages.Skip(nIndex).Take(nCount).SelectMany(p => p))
            {
                doc.InsertBlock(element);
            }
            return doc;
        }

        private void InsertBlock(OpenXmlElement element)
        {
            W.SectionProperties sectPr = MainBody.GetFirstChild<W.SectionProperties>();
            if (sectPr != null)
                MainBody.InsertBefore(element, sectPr);
            else
                MainBody.AppendChild(element);
        }

        /// <summary>
        /// Appends the source's body on a new page, with the pictures it shows.
        /// </summary>
        public void AppendDocument(Document src, ImportFormatMode mode)
        {
            // The mode is ignored here, and no styles, numbering, headers or section settings are
            // copied; only blip pictures get new parts. Aspose.Words instead imports the source's
            // sections and resolves its styles according to the mode.
            if (MainBody.ChildElements.Any(e => !(e is W.SectionProperties)))
            {
                InsertBlock(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
            }
            foreach (OpenXmlElement child in src.MainBody.ChildElements.Where(e => !(e is W.SectionProperties)))
            {
                OpenXmlElement clone = child.CloneNode(true);
                foreach (DocumentFormat.OpenXml.Drawing.Blip blip in clone.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Where(b => b.Embed != null))
                {
                    OpenXmlPart srcPart = src.m_pkg.MainDocumentPart.GetPartById(blip.Embed.Value);
                    ImagePart part = m_pkg.MainDocumentPart.AddImagePart(srcPart.ContentType);
                    using (Stream stream = srcPart.GetStream())
                    {
                        part.FeedData(stream);
                    }
                    blip.Embed = m_pkg.MainDocumentPart.GetIdOfPart(part);
                }
                InsertBlock(clone);
            }
        }

        private byte[] GetBytes()
        {
            m_pkg.MainDocumentPart.Document.Save();
            m_pkg.Save();
            return m_stream.ToArray();
        }

        /// <summary>
        /// .docx is written as it is; .doc and .pdf through LibreOffice.
        /// </summary>
        public void Save(string strPath)
        {
            string strExt = Path.GetExtension(strPath).ToLower();
            // Every extension other than .pdf and .doc is saved as docx in this stub, while
            // Aspose.Words picks a matching format for each extension it knows.
            Save(strPath, strExt == ".pdf" ? SaveFormat.Pdf : strExt == ".doc" ? SaveFormat.Doc : SaveFormat.Docx);
        }

        public void Save(string strPath, SaveFormat format)
        {
            if (format == SaveFormat.Docx)
            {
                File.WriteAllBytes(strPath, GetBytes());
                return;
            }
            string strDocx = Office.TempPath(".docx");
            File.WriteAllBytes(strDocx, GetBytes());
            Office.Convert(strDocx, format == SaveFormat.Pdf ? "pdf" : "doc:MS Word 97", null, strPath);
        }
    }
}
