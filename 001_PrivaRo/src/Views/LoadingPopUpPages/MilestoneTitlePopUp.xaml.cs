/*
 * Shows a popup where the user picks a milestone title from a sorted list or types a custom one,
 * and writes the choice to the shared AddMilestoneViewModel.Instance.SelectedTitle before closing
 * every open popup. Tapping a row sets the title and closes at once. The accept handler chooses
 * between typed text and a selected row, and cancel closes without touching the title.
 */
using Rg.Plugins.Popup.Pages;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views.LoadingPopUpPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MilestoneTitlePopUp : PopupPage
    {

        public MilestoneTitlePopUp()
        {
            InitializeComponent();
            listView.ItemsSource = GetMilestonesTitlesValues();
            // Any row selection goes straight to ClosePopup, so the user does not need to press
            // accept.
            listView.ItemSelected += ClosePopup;
        }

        private async void ClosePopup(object sender, SelectedItemChangedEventArgs e)
        {
            // The cast holds because every item comes from GetMilestonesTitlesValues, which
            // returns strings.
            AddMilestoneViewModel.Instance.SelectedTitle = (string)e.SelectedItem;
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area around it is tapped.
            return false;
        }

        private async void CancelEmail(object sender, EventArgs e)
        {
            // SelectedTitle keeps its previous value on this path.
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
        }

        public List<string> GetMilestonesTitlesValues()
        {
            List<string> titles = new List<string>();
            foreach (MilestonesTitleType milestonesTitle in Utils.MilestonesTitles)
            {
                // The "Custom" entry is left out of the list, since custom titles come from the
                // text field.
                if (milestonesTitle.Title != "Custom")
                    titles.Add(milestonesTitle.Title);
            }
            // Sorted with the default string comparer, so the titles appear in alphabetical order.
            titles.Sort();
            return titles;
        }

        private void AcceptMilestone(object sender, EventArgs e)
        {
            try
            {
                // Text is null until the user types and empty once typed and then cleared; only
                // a title with some text counts as custom text here.
                if (!string.IsNullOrWhiteSpace(customeMilestone.Text) && listView.SelectedItem == null)
                {
                    AddMilestoneViewModel.Instance.SelectedTitle = customeMilestone.Text;
                }
                else if (string.IsNullOrWhiteSpace(customeMilestone.Text) && listView.SelectedItem != null)
                {
                    AddMilestoneViewModel.Instance.SelectedTitle = listView.SelectedItem.ToString();
                }
                // If there is both text and a selection, or neither, SelectedTitle stays
                // unchanged, but the popups still close.
                Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                return;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
