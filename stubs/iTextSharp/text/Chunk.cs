// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using System.Text;

namespace iTextSharp.text
{
    /// <summary>A run of text in one font. '\r' or '\n' in the text starts a new line.</summary>
    public class Chunk : IElement
    {
        /// <summary>Ends the current page; the content after it starts on a new one.</summary>
        public static readonly Chunk NEXTPAGE = new Chunk();

        internal readonly StringBuilder Text = new StringBuilder();
        internal readonly Font Font;
        internal readonly bool IsPageBreak;
        internal float LineHeight;   // 0: not set

        private Chunk()
        {
            IsPageBreak = true;
        }

        public Chunk(string content, Font font)
        {
            Text.Append(content);
            Font = font;
        }

        /// <summary>A copy: same font, same line height, same text so far.</summary>
        public Chunk(Chunk ck)
        {
            Text.Append(ck.Text.ToString());
            Font = ck.Font;
            LineHeight = ck.LineHeight;
            IsPageBreak = ck.IsPageBreak;
        }

        public void setLineHeight(float lineheight)
        {
            LineHeight = lineheight;
        }

        public void Append(string str)
        {
            // Ignored for a page break here; iTextSharp appends it regardless.
            if (!IsPageBreak)
                Text.Append(str);
        }
    }
}
