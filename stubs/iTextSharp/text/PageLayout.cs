// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace iTextSharp.text
{
    /// <summary>Places text line by line, left to right, on pages with PDFsharp's XGraphics.</summary>
    internal sealed class PageLayout : IDisposable
    {
        private struct Item
        {
            internal string Text;
            internal XFont Font;
            internal XBrush Brush;
            internal double X;
        }

        private readonly Document doc;
        private readonly PdfDocument pdf = new PdfDocument();
        private readonly Dictionary<Font, XFont> fonts = new Dictionary<Font, XFont>();
        private readonly Dictionary<XFont, XFont> regularOf = new Dictionary<XFont, XFont>();
        private readonly Dictionary<BaseColor, XBrush> brushes = new Dictionary<BaseColor, XBrush>();
        private readonly List<Item> line = new List<Item>();
        private XGraphics gfx;          // null: no page started for the content to come
        private bool pageHasContent;
        private double y;               // top of the next line, from the page's top edge
        private double lineWidth, lineHeight;
        private int alignment;

        internal PageLayout(Document document)
        {
            doc = document;
            y = doc.MarginTop;
        }

        private double Left => doc.MarginLeft;
        private double Width => doc.PageSize.Width - doc.MarginRight - doc.MarginLeft;
        private double Bottom => doc.PageSize.Height - doc.MarginBottom;

        internal void Place(Block block)
        {
            alignment = block.Alignment;
            if (pageHasContent) y += block.SpacingBefore;
            foreach (Run run in block.Runs)
            {
                if (run.IsPageBreak)
                {
                    FlushLine();
                    if (pageHasContent) EndPage();
                    continue;
                }
                Font font = run.Font ?? DefaultFont();
                double leading = block.FixedLeading + block.MultipliedLeading * font.Size;
                double height = run.LineHeight > 0 ? run.LineHeight : leading > 0 ? leading : font.Size;
                string[] parts = run.Text.Replace("\r\n", "\n").Split('\r', '\n');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i > 0) NewLine(height);
                    PlaceText(parts[i].Replace('\t', ' '), font, height);
                }
            }
            FlushLine();
            y += block.SpacingAfter;
        }

        internal void Save(Stream output)
        {
            FlushLine();
            // With nothing placed, one empty page is written; iTextSharp 5 instead throws on Close
            // because the document has no pages.
            if (pdf.PageCount == 0) StartPage();
            gfx?.Dispose();
            gfx = null;
            pdf.Save(output, false);
        }

        public void Dispose()
        {
            gfx?.Dispose();
            pdf.Dispose();
        }

        private Font defaultFont;

        /// <summary>For text given without a font: the first font file loaded, 12 pt, black.</summary>
        private Font DefaultFont()
        {
            // Text without a font takes the first loaded font file and fails when none exists;
            // iTextSharp falls back to Helvetica 12 pt instead.
            if (BaseFont.FirstCreated == null)
                throw new InvalidOperationException("A Paragraph(string) needs a font: create one with BaseFont.CreateFont first.");
            return defaultFont ?? (defaultFont = new Font(BaseFont.FirstCreated, 12f, Font.NORMAL, BaseColor.BLACK));
        }

        private void PlaceText(string text, Font font, double height)
        {
            if (text.Length == 0) return;
            XFont xfont = GetFont(font);
            XBrush brush = GetBrush(font.Color);
            while (text.Length > 0)
            {
                double room = Width - lineWidth;
                // Spaces at the end may run past the margin: they show nothing.
                if (Measure(text.TrimEnd(' '), xfont) <= room + 0.001)
                {
                    AddItem(text, xfont, brush, height);
                    return;
                }
                int fit = FitCount(text, xfont, room);
                if (fit == 0 && line.Count == 0) fit = 1;
                int cut = fit;
                int space = fit > 0 ? text.LastIndexOf(' ', fit - 1) : -1;
                if (space > 0) cut = space;
                else if (line.Count > 0 && text[0] != ' ') cut = 0;   // the word goes to the next line whole
                if (cut > 0) AddItem(text.Substring(0, cut).TrimEnd(' '), xfont, brush, height);
                if (line.Count == 0) NewLine(height); else FlushLine();
                text = text.Substring(cut).TrimStart(' ');
            }
        }

        private int FitCount(string text, XFont font, double room)
        {
            int lo = 0, hi = text.Length;   // text.Substring(0, lo) fits
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (Measure(text.Substring(0, mid), font) <= room + 0.001) lo = mid; else hi = mid - 1;
            }
            return lo;
        }

        private void AddItem(string text, XFont font, XBrush brush, double height)
        {
            double w = Measure(text, font);
            line.Add(new Item { Text = text, Font = font, Brush = brush, X = lineWidth });
            lineWidth += w;
            lineHeight = Math.Max(lineHeight, height);
        }

        /// <summary>A line break: ends the current line, or leaves an empty line of the given height.</summary>
        private void NewLine(double height)
        {
            if (line.Count > 0) FlushLine();
            else y += height;
        }

        private void FlushLine()
        {
            if (line.Count == 0) return;
            if (y + lineHeight > Bottom + 0.001 && pageHasContent) EndPage();
            if (gfx == null) StartPage();
            // Alignment 2 is right and 1 is centre, as in iTextSharp's Element constants. Any
            // other value, justified (3) included, is laid out left here, while iTextSharp
            // stretches justified lines to both margins.
            double shift = alignment == 2 ? Math.Max(0, Width - lineWidth)
                : alignment == 1 ? Math.Max(0, (Width - lineWidth) / 2) : 0;
            double baseline = y + lineHeight;
            foreach (Item item in line)
                gfx.DrawString(item.Text, item.Font, item.Brush, Left + shift + item.X, baseline);
            y = baseline;
            pageHasContent = true;
            line.Clear();
            lineWidth = 0;
            lineHeight = 0;
        }

        private void StartPage()
        {
            PdfPage page = pdf.AddPage();
            page.Width = XUnit.FromPoint(doc.PageSize.Width);
            page.Height = XUnit.FromPoint(doc.PageSize.Height);
            gfx = XGraphics.FromPdfPage(page);
        }

        /// <summary>The next content goes on a new page (started when something is drawn).</summary>
        private void EndPage()
        {
            gfx?.Dispose();
            gfx = null;
            pageHasContent = false;
            y = doc.MarginTop;
        }

        private double Measure(string text, XFont font)
        {
            if (text.Length == 0) return 0;
            if (gfx == null) StartPage();
            // Simulated bold measures wider; the regular width keeps the monospace columns in line.
            return gfx.MeasureString(text, regularOf[font]).Width;
        }

        private XFont GetFont(Font font)
        {
            if (!fonts.TryGetValue(font, out XFont xfont))
            {
                if (font.Face == null) throw new InvalidOperationException("A Font needs a BaseFont.");
                xfont = new XFont(font.Face.FamilyName, font.Size,
                    font.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                    new XPdfFontOptions(PdfFontEncoding.Unicode));
                fonts.Add(font, xfont);
                regularOf[xfont] = font.IsBold
                    ? new XFont(font.Face.FamilyName, font.Size, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode))
                    : xfont;
            }
            return xfont;
        }

        private XBrush GetBrush(BaseColor color)
        {
            if (!brushes.TryGetValue(color, out XBrush brush))
            {
                brush = new XSolidBrush(XColor.FromArgb(color.R, color.G, color.B));
                brushes.Add(color, brush);
            }
            return brush;
        }
    }
}
