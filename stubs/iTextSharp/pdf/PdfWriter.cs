// Stand-in for iTextSharp 5 (not served here): holds only the members RalroMex calls,
// and hands the PDF writing to PDFsharp 6.2.4.
using System;
using System.IO;

namespace iTextSharp.text.pdf
{
    /// <summary>Ties a Document to the stream its PDF is written to when the document is closed
    /// (the stream is closed then too).</summary>
    public class PdfWriter
    {
        private PdfWriter()
        {
        }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (os == null) throw new ArgumentNullException(nameof(os));
            document.Output = os;
            return new PdfWriter();
        }
    }
}
