// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using System;
using System.Collections.Generic;

namespace iTextSharp.text
{
    /// <summary>A sequence of chunks that flow one after another.</summary>
    public class Phrase : IElement
    {
        internal readonly List<Chunk> Chunks = new List<Chunk>();
        internal float FixedLeading, MultipliedLeading;

        internal Phrase()
        {
        }

        public void SetLeading(float fixedLeading, float multipliedLeading)
        {
            FixedLeading = fixedLeading;
            MultipliedLeading = multipliedLeading;
        }

        public bool Add(IElement element)
        {
            if (element is Chunk chunk)
                Chunks.Add(chunk);
            else if (element is Phrase phrase)
                Chunks.AddRange(phrase.Chunks);
            else
                throw new ArgumentException("Only a Chunk or a Phrase can be added to a Phrase.", nameof(element));
            return true;
        }
    }

    /// <summary>A phrase that starts on a new line, with alignment and spacing.</summary>
    public class Paragraph : Phrase
    {
        /// <summary>0 left, 1 centre, 2 right.</summary>
        public int Alignment { get; set; }
        public float SpacingBefore { get; set; }
        public float SpacingAfter { get; set; }

        /// <summary>A paragraph with this text in no set font (the first font the program created is used).</summary>
        public Paragraph(string str)
        {
            if (!string.IsNullOrEmpty(str))
                Chunks.Add(new Chunk(str, null));
        }

        /// <summary>A paragraph holding the phrase's chunks; a paragraph's alignment and spacing are kept.</summary>
        public Paragraph(Phrase phrase)
        {
            Chunks.AddRange(phrase.Chunks);
            SetLeading(phrase.FixedLeading, phrase.MultipliedLeading);
            if (phrase is Paragraph p)
            {
                Alignment = p.Alignment;
                SpacingBefore = p.SpacingBefore;
                SpacingAfter = p.SpacingAfter;
            }
        }
    }
}
