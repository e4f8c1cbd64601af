using System;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    /// <summary>
    /// Asks the e-mail address to share a chart or the selected milestones with. Utils.shareType,
    /// set by the page that pushes it, names whose SendEmail gets the address; SendEmail checks
    /// it, and closes the popups only when it is valid, so a wrong address can be corrected here.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Popup : PopupPage
    {
        public Popup()
        {
            InitializeComponent();
        }

        private void SendEmail(object sender, EventArgs e)
        {
            string email = emailEntry.Text;
            switch (Utils.shareType)
            {
                case ShareType.LineGraph:
                    LineChartViewModel.Instance.SendEmail(email);
                    break;
                case ShareType.StackedGraph:
                    StackedColumnChartViewModel.Instance.SendEmail(email);
                    break;
                case ShareType.MilkGraph:
                    FeedingMilkGraphViewModel.Instance.SendEmail(email);
                    break;
                case ShareType.Milestone:
                    MilestonesListPageViewModel.Instance.SendEmail(email);
                    break;
            }
        }

        private async void CancelEmail(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync(true);
        }
    }
}
