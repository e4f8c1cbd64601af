using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    /// <summary>
    /// Who made the app, opened from the shield icon of the home page's toolbar. The cross or a
    /// tap outside closes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolteniaInfoPopUp : PopupPage
    {
        public SolteniaInfoPopUp()
        {
            InitializeComponent();
        }

        private async void CloseInfo(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync(true);
        }
    }
}
