// Stand-in for Syncfusion.Pdf.Graphics (PdfGraphics, PdfImage) from Syncfusion.Pdf.Portable: drawing
// is done by PDFsharp's XGraphics and images are read by PDFsharp's XImage (PNG, JPEG...).
using System.IO;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>Draws on a page; positions are taken from the top-left of the client area.</summary>
    public class PdfGraphics
    {
        readonly PdfSharp.Pdf.PdfPage page;
        readonly double margin;

        internal PdfGraphics(PdfSharp.Pdf.PdfPage page, double margin)
        {
            this.page = page;
            this.margin = margin;
        }

        /// <summary>Draws the image stretched to the given rectangle (points).</summary>
        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                graphics.DrawImage(image.Image, margin + x, margin + y, width, height);
            }
        }
    }

    /// <summary>An image to draw in a PDF.</summary>
    public class PdfImage
    {
        PdfImage(XImage image)
        {
            Image = image;
        }

        internal XImage Image { get; }

        /// <summary>Reads an image (PNG, JPEG...) from the stream, from its current position.</summary>
        public static PdfImage FromStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new PdfImage(XImage.FromStream(copy));
        }
    }
}
