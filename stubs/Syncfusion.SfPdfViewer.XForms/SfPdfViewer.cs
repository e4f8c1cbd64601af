// Stand-in for Syncfusion.SfPdfViewer.XForms.SfPdfViewer: a plain Xamarin.Forms view holding the
// PDF stream it is given. Nothing is drawn (no renderer).
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    /// <summary>Shows the PDF document read from InputFileStream.</summary>
    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(
            nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null);

        public Stream InputFileStream
        {
            get { return (Stream)GetValue(InputFileStreamProperty); }
            set { SetValue(InputFileStreamProperty, value); }
        }
    }
}
