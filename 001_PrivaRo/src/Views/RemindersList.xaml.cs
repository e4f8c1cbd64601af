/*
 * Backs a XAML-defined page compiled at build time; the constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using PrivaRo.Helpers;
using Prism.Mvvm;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemindersList : ContentPage
    {
        public RemindersList()
        {
            // Named XAML elements stay null until this call returns.
            InitializeComponent();            
        }
    }
}
