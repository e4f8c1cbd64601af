/*
 * Code-behind for a page listing Milestone items, with two tap modes chosen by the view model's
 * ActiveSelection flag. In normal mode a tapped item becomes the view model's SelectedMilestone
 * and opens in a MilestoneViewEdit popup. In selection mode a tap toggles the item's checkmark and
 * opacity flags and adds or removes it in the shared Utils.shareMilestone.Milestones collection.
 * The share handlers set each item's WidthGrid flag and, when that collection is not empty, pass
 * it to the view model's ShareSelection, while cleanSelecteditems resets every item flag and
 * empties the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using PrivaRo.ViewModels;
using PrivaRo.Models;
using PrivaRo.Views;
using PrivaRo.CustomToolbar;
using Syncfusion.SfPdfViewer.XForms;
using PrivaRo.Infrastructure;

namespace PrivaRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MilestonesListPage : ContentPage
	{
		//Estatico para poder ejucatlo desde mvvmodel
		public static MilestonesListPage Instance;
        public bool IsActiveSharing { get; set; }

		public MilestonesListPage ()
		{
			InitializeComponent ();
			// Each new page overwrites the static reference, so it always points at the most
			// recently built page.
			Instance = this;
			IsActiveSharing = false;
		}

        async private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			//Lo deseleccciona de la lista
			if (milestoneList.SelectedItem != null)
            {
                var selectedMilestone = (Milestone)milestoneList.SelectedItem;
                ((MilestonesListPageViewModel)BindingContext).SelectedMilestone = selectedMilestone;
                await PopupNavigation.PushAsync(new MilestoneViewEdit(selectedMilestone));
            }
            // Resetting SelectedItem lets the same row raise the event again on its next tap.
            milestoneList.SelectedItem = null;
		}
       
		private void CancelSelection(object sender, EventArgs e)
        {
            cleanSelecteditems();
        }

        public void cleanSelecteditems()
        {
            var vm = (MilestonesListPageViewModel)BindingContext;
            vm.ActiveSelection = false;
            foreach (var item in vm.Items)
            {
                item.WidthGrid=false;
                item.OpacityFrame = false;
                item.CheckmarkImageSource = false;
            }
            // Emptying the shared collection keeps it in step with the cleared checkmarks.
            Utils.shareMilestone.Milestones.Clear();
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            MilestonesListPageViewModel vm = (MilestonesListPageViewModel)BindingContext;
            Milestone item = (Milestone)e.Item;
            if (vm.ActiveSelection)
            {
                item.CheckmarkImageSource = !item.CheckmarkImageSource;
                item.OpacityFrame = !item.OpacityFrame;
                
                // The toggled checkmark decides add or remove, so a second tap on the same item
                // takes it back out.
                if(((Milestone)e.Item).CheckmarkImageSource){
                    Utils.shareMilestone.Milestones.Add(item);
                }else{
                    Utils.shareMilestone.Milestones.Remove(item);
                }
            }
            else
            {
                vm.SelectedMilestone = item;
                // The push is not awaited, so the handler returns before the popup appears.
                PopupNavigation.PushAsync(new MilestoneViewEdit(item));
            }
        }

        void ShareButtonTapped(Object sender, EventArgs e){
            MilestonesListPageViewModel vm = (MilestonesListPageViewModel)BindingContext;
            foreach (var item in vm.Items)
            {
                item.WidthGrid = true;
            }
        }

        async void ShareSelectionAsync(Object sender, EventArgs e)
        {
            MilestonesListPageViewModel vm = (MilestonesListPageViewModel)BindingContext;

            // With nothing selected only the message is shown and the item flags stay as they are.
            if (Utils.shareMilestone.Milestones.Count() == 0)
            {
                await vm.EmptySelectionMessage();
            }else{
                await vm.ShareSelection();
                foreach (var item in vm.Items)
                {
                    item.WidthGrid = true;
                }
            }
        }
    }
}
