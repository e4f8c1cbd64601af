using System;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    /// <summary>
    /// Shows one milestone of the list: its photo, title, date and description. Edit opens the
    /// edit page for the list's SelectedMilestone, which the list sets before pushing this popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MilestoneViewEdit : PopupPage
    {
        public MilestoneViewEdit(Milestone milestone)
        {
            InitializeComponent();
            BindingContext = milestone;
        }

        private async void EditMilestone(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync(true);
            await MilestonesListPageViewModel.Instance.EditMilestone();
        }

        private async void CloseMilestone(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync(true);
        }
    }
}
