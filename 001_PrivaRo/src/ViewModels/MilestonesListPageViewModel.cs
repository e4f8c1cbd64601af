/*
 * Drives the milestones list. Each navigation to the page clears Items and fetches the current
 * baby profile's milestones. Each image is written to local storage before its milestone is added
 * to the bound collection. When the server returns nothing, the user is sent to the add page, and
 * NoMilestones keeps that from repeating on later empty loads. Sharing runs in steps: ButtonShare
 * turns on selection mode and starts a fresh share object in Utils, ShareSelection opens the
 * popup, and SendEmail checks the address, shares, and clears the page's selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using PrivaRo.Abstractions;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Views;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net.Http;
using System;

namespace PrivaRo.ViewModels
{
    public partial class MilestonesListPageViewModel : AppMapViewModelBase
	{
		/// <summary>
		/// Assigned in the constructor, so it holds the most recently created list view model.
		/// </summary>
		public static MilestonesListPageViewModel Instance;

		public ICommand ButtonLeftCommand { get; }
		public ICommand IconRightCommand { get; }
		public ICommand OnTapButtonShareCommand { get; }
        public IPageDialogService _dialogService;
        private Milestone _selectedMilestone;
        /// <summary>
        /// LoadMilestones sets this to true at the start and to false once milestones or an empty
        /// result arrive. It stays true if the request throws.
        /// </summary>
        private bool _footerVisible = true;
        private int _widthGrid = 10;
        private bool _activeSelection;
        private bool _noMilestones;
        private const int PageSize = 10;
        public static Milestone LastMilestone;

        public Milestone SelectedMilestone
        {
            get { return _selectedMilestone; }
            set
            {
                SetProperty(ref _selectedMilestone, value);
            }
        }
        public bool FooterVisible
        {
            get { return _footerVisible; }
            set
            {
                SetProperty(ref _footerVisible, value);
            }
        }
        public int WidthGrid
        {
            get { return _widthGrid; }
            set
            {
                SetProperty(ref _widthGrid, value);
            }
        }
        public bool ActiveSelection
        {
            get { return _activeSelection; }
            set
            {
                SetProperty(ref _activeSelection, value);
            }
        }
        public bool NoMilestones
        {
            get { return _noMilestones; }
            set
            {
                SetProperty(ref _noMilestones, value);
            }
        }


        public ObservableCollection<Milestone> Items { get; set; }
        public bool MoreMilestones { get; set; }
        private List<Milestone> _milestonesView;
        public List<Milestone> MilestonesView
        {
            get
            {
                return _milestonesView;
            }
            set
            {
                SetProperty(ref _milestonesView, value);
            }
        }

        List<Milestone> _milestones;
        public List<Milestone> Milestones
        {
            get
            {
                return _milestones;
            }
            set
            {
                SetProperty(ref _milestones, value);
            }
        }
        public MilestonesListPageViewModel (INavigationService navigationService, IPageDialogService dialogService)
            : base (navigationService, dialogService)
		{
            MoreMilestones = true;
            // Created once and then cleared on each navigation rather than replaced, so anything
            // bound to it keeps the same collection.
            Items = new ObservableCollection<Milestone>();
			Instance = this;
			ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
			IconRightCommand = new Command(async () => await ButtonAdd());
			OnTapButtonShareCommand = new Command(async () => await ButtonShare());
			_dialogService = dialogService;
		}

        public async Task ButtonAdd()
		{
			await NavigationService.NavigateAsync("AddMilestonePage");
        }

		public async Task ButtonShare()
		{
			// Entering selection mode replaces the shared share object with an empty milestone
			// list, which drops any earlier selection.
			ActiveSelection = true;
			Utils.shareMilestone = new ShareMilestoneDTO();
			Utils.shareMilestone.Milestones = new List<Milestone>();
		}

		public async Task EmptySelectionMessage()
		{
			await _dialogService.DisplayAlertAsync("Alert", "Select milestones to share", "OK");
		}

		public async Task ShareSelection()
		{
			// The share type is set before the popup opens.
			Utils.shareType = ShareType.Milestone;
			await PopupNavigation.PushAsync(new Popup());
		}

		/// <summary>
		/// Null, empty or non-matching addresses, checked after trimming, only show an alert and
		/// leave the popup open. A valid address is trimmed and passed to ShareMilestone, then all
		/// popups close and the page's selected items are cleared.
		/// </summary>
		public async void SendEmail(string email)
        {
   
            if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email.Trim(), Utils.emailRegex))
            {
                await Application.Current.MainPage.DisplayAlert("Oops ", "That email doesn't look right. Please try again.", "OK");
            }
            else
            {
                ShareMilestone(email.Trim());
                await PopupNavigation.PopAllAsync(true);
				MilestonesListPage.Instance.cleanSelecteditems();

            }
        }

		public async Task EditMilestone()
		{

			// Opens the same page used for adding, with from=edit passed as a navigation
			// parameter.
			NavigationParameters navigationParam = new NavigationParameters("from=edit");
			await NavigationService.NavigateAsync("AddMilestonePage", navigationParam);
		}

		private async Task ButtonBackCommandMethod()
		{
            await NavigationService.GoBackAsync();
		}

		private void OnTapSolid()
		{
            NavigationService.NavigateAsync("SolidPage");
		}

		private void OnTapBottle()
		{
            NavigationService.NavigateAsync("BottlePage");
		}

		private void OnTapNursing()
		{
            NavigationService.NavigateAsync("NursingPage");
		}

        /// <summary>
        /// Waits the given number of milliseconds and then runs the action. A null action throws
        /// only after the delay.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, System.Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();

        }

        /// <summary>
        /// OnNavigatingTo calls this without awaiting it, so IsBusy makes a call that arrives
        /// during a running load return without loading.
        /// </summary>
        private  async void LoadMilestones()
        {
			if (IsBusy)
				return;
            IsBusy = true;
            try
            {
                FooterVisible = true;
                List<Milestone> milestoneList = new List<Milestone>();

                var result = await CloudService.InvokeApiAsync($"/tables/Milestones/{UserManager.BabyProfileObject.Id}", HttpMethod.Get);

                // HasValues is false for an empty JSON array, which leads to the no-milestones
                // branch; a non-empty array is turned into the list.
                if (result.HasValues)
                { 
                    milestoneList = result.ToObject<List<Milestone>>();


                     NoMilestones = false;
                    if (milestoneList.Count>0)
                    {
                        foreach (var milestone in milestoneList)
                        {
                            // A milestone with an image type has its bytes saved under its id plus
                            // that type as the file name. For example, id 7 and type .jpg give
                            // 7.jpg. Otherwise the bundled baby.jpg is shown.
                            if (!string.IsNullOrEmpty(milestone.ImageType))
                            {
                                milestone.ImagePath = await SaveMilestonePicture(milestone.ImageStream, $"{milestone.Id}{milestone.ImageType}");
                            }
                            else
                            {
                                milestone.ImagePath = "baby.jpg";
                            }
                            
                            // An empty title falls back to the title of the milestone's title
                            // type.
                            if (string.IsNullOrEmpty(milestone.Title))
                            {
                                milestone.Title = milestone.MilestoneTitleType.Title;
                            }

                            // Items grows one milestone at a time, each added only after its image
                            // has been saved.
                            Items.Add(milestone);
                        }

                        FooterVisible = false;
                        return;
                    }
                }
                else
                {
                    // If you get here is because you have no milestones
                    FooterVisible = false;

                    // NoMilestones starts false, so the first empty result opens the add page and
                    // sets the flag. Later empty results stay on this page until a load that finds
                    // milestones resets the flag.
                    if (!NoMilestones)
                    {
                        await NavigationService.NavigateAsync("AddMilestonePage");
                        NoMilestones = true;
                    }
                }
            }
            catch(Exception e)
            {
                // After handling the exception, the connectivity check runs. IsBusy is still
                // cleared by the finally block.
                ExceptionHandling.HandleException(e);
                Utils.CheckCurrentConnectivity();
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Saves the bytes through the platform file service and returns the root folder joined to
        /// the name with a slash. For example, root /data/files and 7.jpg give /data/files/7.jpg.
        /// </summary>
        private async Task<string> SaveMilestonePicture(byte[] imageStream, string imageName)
        {
            IFileUtil fileUtil = DependencyService.Get<IFileUtil>();
            string rootFolder = fileUtil.GetRootFolder().Path;

            await fileUtil.SaveImage(imageStream, imageName);

            return rootFolder + '/' + imageName;
        }

        /// <summary>
        /// Clearing before reloading keeps a return to the page from showing each milestone twice.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (Items != null)
                Items.Clear();
            LoadMilestones();
        }
    }
}
