// Stand-in for Syncfusion.Pdf (PdfDocument, PdfPageCollection, PdfPage) from Syncfusion.Pdf.Portable:
// the document is made by PDFsharp. Pages are A4 with Syncfusion's default 40-point margins.
using System.IO;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    /// <summary>A PDF document being made.</summary>
    public class PdfDocument
    {
        readonly PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();

        public PdfDocument()
        {
            Pages = new PdfPageCollection(document);
        }

        public PdfPageCollection Pages { get; }

        /// <summary>Writes the document to the stream, which is left open.</summary>
        public void Save(Stream stream)
        {
            document.Save(stream, false);
        }

        /// <summary>Releases the document; it can no longer be used.</summary>
        public void Close(bool completely)
        {
            document.Dispose();
        }
    }

    /// <summary>The pages of a document.</summary>
    public class PdfPageCollection
    {
        readonly PdfSharp.Pdf.PdfDocument document;

        internal PdfPageCollection(PdfSharp.Pdf.PdfDocument document)
        {
            this.document = document;
        }

        /// <summary>Adds an A4 page at the end of the document.</summary>
        public PdfPage Add()
        {
            PdfSharp.Pdf.PdfPage page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            return new PdfPage(page);
        }
    }

    /// <summary>A page: its graphics draw inside the margins (the client area).</summary>
    public class PdfPage
    {
        internal const double Margin = 40;

        readonly PdfSharp.Pdf.PdfPage page;

        internal PdfPage(PdfSharp.Pdf.PdfPage page)
        {
            this.page = page;
            Graphics = new PdfGraphics(page, Margin);
        }

        public PdfGraphics Graphics { get; }

        /// <summary>The size of the page inside its margins, in points.</summary>
        public SizeF GetClientSize()
        {
            return new SizeF((float)(page.Width.Point - 2 * Margin), (float)(page.Height.Point - 2 * Margin));
        }
    }
}
