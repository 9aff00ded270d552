/*
 * Strips form-feed page-break characters that end runs in a Word document, deleting any paragraph
 * left with no children. ProcessSection picks the section's last Body and handles only the first
 * run whose text ends with a form feed. RemovePageBreakFromParagraph removes a paragraph's first
 * run when it is exactly one form feed. RemovePageBreak does the actual edit for both the section
 * path and the last-paragraph path.
 */
using System;
using System.Linq;
using Aspose.Words;

namespace Pdfcore.Src.Operate.Word
{
    class SplitPageBreakCorrector
    {
        private const string PageBreakStr = "\f";
        private const char PageBreak = '\f';

        public static void ProcessSection(Section section)
        {
            if (section.ChildNodes.Count == 0)
            {
                return;
            }
            var body = section.ChildNodes.OfType<Body>().LastOrDefault();
            if (body == null)
            {
                return;
            }
            var run = body.GetChildNodes(NodeType.Run, true).OfType<Run>().FirstOrDefault(p => p.Text.EndsWith(PageBreakStr));
            if (run != null)
            {
                RemovePageBreak(run);
            }

        }


        public static void RemovePageBreakFromParagraph(Paragraph paragraph)
        {
            
            // Expects the first child to be a Run; the cast throws for any other node type.
            var firstRun = (Run)paragraph.FirstChild;
            if (firstRun.Text.Equals(PageBreakStr))
            {
                paragraph.RemoveChild(firstRun);
            }
        }

        private static void ProcessLastParagraph(Paragraph paragraph)
        {
            var lastNode = paragraph.ChildNodes[paragraph.ChildNodes.Count - 1];
            if (lastNode.NodeType != NodeType.Run)
            {
                return;
            }
            var lastRun = (Run)lastNode;
            RemovePageBreak(lastRun);
        }


        private static void RemovePageBreak(Run run)
        {
            // The parent paragraph is read before the run is removed, because a removed run no
            // longer points to its paragraph.
            var paragraph = run.ParentParagraph;
            if (run.Text.Equals(PageBreakStr))
            {
                paragraph.RemoveChild(run);
            }
            else if (run.Text.EndsWith(PageBreakStr))
            {
                // TrimEnd drops every trailing form feed, so a run ending in two form feeds loses
                // both.
                run.Text = run.Text.TrimEnd(PageBreak);
            }
            // A paragraph emptied by the removal is itself removed from its parent.
            if(paragraph.ChildNodes.Count == 0)
            {
                paragraph.ParentNode.RemoveChild(paragraph);
            }
        }
    }
}
