// Stand-in for Syncfusion.Drawing.SizeF (Syncfusion.Pdf.Portable): a width and height in points.
namespace Syncfusion.Drawing
{
    /// <summary>A size with float width and height.</summary>
    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }
    }
}
