// Stand-in for Syncfusion.SfBusyIndicator.XForms.SfBusyIndicator: a plain Xamarin.Forms view. The
// app only declares its xmlns (ProfileInvitation.xaml) and sets nothing on it.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    /// <summary>A busy (loading) indicator.</summary>
    public class SfBusyIndicator : View
    {
    }
}
