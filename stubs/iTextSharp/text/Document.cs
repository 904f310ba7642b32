// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iTextSharp.text
{
    /// <summary>Collects paragraphs; Close lays them out on pages and writes the PDF
    /// to the stream given to PdfWriter.GetInstance.</summary>
    public class Document
    {
        internal readonly Rectangle PageSize;
        internal readonly float MarginLeft, MarginRight, MarginTop, MarginBottom;
        internal Stream Output;
        private readonly List<Block> blocks = new List<Block>();
        private bool open, closed;

        public Document(Rectangle pageSize, float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            PageSize = pageSize ?? throw new ArgumentNullException(nameof(pageSize));
            MarginLeft = marginLeft;
            MarginRight = marginRight;
            MarginTop = marginTop;
            MarginBottom = marginBottom;
        }

        public void Open()
        {
            if (closed) throw new InvalidOperationException("The document has been closed.");
            open = true;
        }

        /// <summary>Takes a copy of the element's text as it is now (later changes to its chunks do not count).</summary>
        public bool Add(IElement element)
        {
            if (!open || closed) throw new InvalidOperationException("The document is not open.");
            var block = new Block();
            if (element is Phrase phrase)
            {
                block.FixedLeading = phrase.FixedLeading;
                block.MultipliedLeading = phrase.MultipliedLeading;
                if (phrase is Paragraph p)
                {
                    block.Alignment = p.Alignment;
                    block.SpacingBefore = p.SpacingBefore;
                    block.SpacingAfter = p.SpacingAfter;
                }
                block.Runs.AddRange(phrase.Chunks.Select(Run.Of));
            }
            else if (element is Chunk chunk)
                block.Runs.Add(Run.Of(chunk));
            else
                throw new ArgumentException("Only a Chunk, a Phrase or a Paragraph can be added.", nameof(element));
            blocks.Add(block);
            return true;
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            open = false;
            if (Output == null) return;
            try
            {
                using (var layout = new PageLayout(this))
                {
                    foreach (Block block in blocks)
                        layout.Place(block);
                    layout.Save(Output);
                }
            }
            finally
            {
                Output.Dispose();
            }
        }
    }

    /// <summary>A paragraph as it was when added.</summary>
    internal sealed class Block
    {
        internal readonly List<Run> Runs = new List<Run>();
        internal int Alignment;
        internal float SpacingBefore, SpacingAfter, FixedLeading, MultipliedLeading;
    }

    /// <summary>A chunk as it was when added.</summary>
    internal sealed class Run
    {
        internal string Text;
        internal Font Font;
        internal float LineHeight;
        internal bool IsPageBreak;

        internal static Run Of(Chunk c) =>
            new Run { Text = c.Text.ToString(), Font = c.Font, LineHeight = c.LineHeight, IsPageBreak = c.IsPageBreak };
    }
}
