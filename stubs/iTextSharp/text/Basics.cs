// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using iTextSharp.text.pdf;

namespace iTextSharp.text
{
    /// <summary>Anything that can be added to a Phrase or a Document.</summary>
    public interface IElement
    {
    }

    /// <summary>A colour of text.</summary>
    public class BaseColor
    {
        public static readonly BaseColor BLACK = new BaseColor(0, 0, 0);
        public static readonly BaseColor RED = new BaseColor(255, 0, 0);

        internal readonly int R, G, B;

        internal BaseColor(int r, int g, int b)
        {
            R = r; G = g; B = b;
        }
    }

    /// <summary>A typeface file, a size in points, a style (NORMAL or BOLD) and a colour.</summary>
    public class Font
    {
        public const int NORMAL = 0;
        public const int BOLD = 1;

        internal readonly BaseFont Face;
        internal readonly float Size;
        internal readonly int Style;
        internal readonly BaseColor Color;

        public Font(BaseFont bf, float size, int style, BaseColor color)
        {
            Face = bf;
            Size = size;
            Style = style;
            Color = color ?? BaseColor.BLACK;
        }

        internal bool IsBold => Style >= 0 && (Style & BOLD) != 0;
    }

    /// <summary>A page size in points (1/72 inch).</summary>
    public class Rectangle
    {
        internal readonly float Width, Height;

        internal Rectangle(float width, float height)
        {
            Width = width; Height = height;
        }
    }

    /// <summary>The page sizes the program uses.</summary>
    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(595f, 842f);
    }
}
