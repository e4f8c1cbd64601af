/*
 * Code-behind for a compiled XAML page whose only logic is building its markup-defined UI on
 * construction.
 */
using PCLStorage;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PrivaRo.Config;
using PrivaRo.Helpers;
using Syncfusion.ListView.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvitePage : ContentPage
    {
        public InvitePage()
        {
            // Named elements from the XAML stay null until this call creates them.
            InitializeComponent();
        }
    }
}
