/*
 * Drives the home screen's category menu and its popups. The diaper button toggles a submenu popup
 * and a pointer triangle under it, and the shared AnimationBusy flag drops taps while that
 * animation runs. Whichever triangle is visible then tells the add button which page to open
 * through the view model's navigation service. DisableMenu and EnableMenu dim and restore the five
 * category buttons, and closePopUps resets the submenu, buttons, triangles and the tip, feedback
 * and share frames. Star taps show a one-to-five rating by swapping images, and OnContent closes
 * whatever is open when the page body is tapped.
 */
using System;
using Prism.Services;
using Prism.Navigation;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Unity;
using Plugin.Connectivity;
using Syncfusion.Licensing;
using PrivaRo.ViewModels;
using System.Threading.Tasks;

namespace PrivaRo.Views
{
    public partial class HomePage : ContentPage
    {
		/// <summary>
		/// A diaper button at scale 0.9 counts as selected, so tapping it again scales it back to 1
		/// and hides the popup and triangle. Otherwise the popup is shown or pulsed, the button
		/// shrinks to 0.9 and its triangle slides in.
		/// </summary>
		public async void OnTapButtonDiaper(object sender, EventArgs e)
		{
			if (!AnimationBusy)
			{
				// The other four buttons are disabled so their taps can't start a competing
				// animation until this sequence finishes and re-enables them.
				AnimationBusy = true;
				this.buttonFeeding.IsEnabled = false;
				this.buttonTummy.IsEnabled = false;
				this.buttonBathing.IsEnabled = false;
				this.buttonSleep.IsEnabled = false;

				if (this.buttonDiaper.IsEnabled)
				{
					BackMenu("buttonDiaper");
					if (this.buttonDiaper.Scale == 0.9)
					{
						await this.buttonDiaper.ScaleTo(1, 100);
						this.DownTriangle5.IsVisible = false;
						this.MenuPopUp.IsVisible = false;
					}
					else
					{
						// An already visible popup means another category was selected, so the
						// popup is only pulsed from 1.05 back to 1 instead of grown from zero.
						if (this.MenuPopUp.IsVisible)//switching submenu
						{
							await this.MenuPopUp.ScaleTo(1.05, 10);
							await this.MenuPopUp.ScaleTo(1, 50);
						}
						else
						{
							// Starting at scale 0 lets the first ScaleTo grow the popup from
							// nothing to 1.05.
							this.MenuPopUp.Scale = 0;
							this.MenuPopUp.IsVisible = true;
							await this.MenuPopUp.ScaleTo(1.05, 10);
							await this.MenuPopUp.ScaleTo(1, 50);
						}
						await this.buttonDiaper.ScaleTo(0.9, 100);
						hideTriangles();
						// The triangle starts 12 units up and TranslateTo moves it to -12 + 12 =
						// 0, so it slides down into place.
						this.DownTriangle5.TranslationY = -12;
						this.DownTriangle5.IsVisible = true;
						await this.DownTriangle5.TranslateTo(0, this.DownTriangle5.TranslationY + 12, 100);
					}
					
					this.buttonFeeding.IsEnabled = true;
					this.buttonTummy.IsEnabled = true;
					this.buttonBathing.IsEnabled = true;
					this.buttonSleep.IsEnabled = true;
				}
				AnimationBusy = false;
			}
		}

		/// <summary>
		/// The first visible triangle, checked from 1 to 5, picks the page; with none visible the
		/// tap does nothing. The true argument asks Prism for modal navigation.
		/// </summary>
		public async void OnTapButtonAdd(object sender, EventArgs e)
		{
			if (DownTriangle1.IsVisible)
			{
				await ((HomePageViewModel)this.BindingContext).NavigationService.NavigateAsync("SleepTimePage", null, true);
			}
			else if (DownTriangle2.IsVisible)
			{
				await ((HomePageViewModel)this.BindingContext).NavigationService.NavigateAsync("TummyTimePage", null, true);
			}
			else if (DownTriangle3.IsVisible)
			{
				await ((HomePageViewModel)this.BindingContext).NavigationService.NavigateAsync("FeedingPage", null, true);
			}
			else if (DownTriangle4.IsVisible)
			{
				await ((HomePageViewModel)this.BindingContext).NavigationService.NavigateAsync("BathTimePage", null, true);
			}
			else if (DownTriangle5.IsVisible)
			{
				await ((HomePageViewModel)this.BindingContext).NavigationService.NavigateAsync("DiaperUsePage", null, true);
			}

		}


		/// <summary>
		/// Every button is disabled and all but the named one fade to half opacity; the named one
		/// is then re-enabled. An unknown name leaves all five disabled and faded. The fades are
		/// not awaited, so this returns before they finish.
		/// </summary>
		public void DisableMenu(string btnName)
		{
			this.buttonTummy.IsEnabled = false;
			this.buttonFeeding.IsEnabled = false;
			this.buttonBathing.IsEnabled = false;
			this.buttonDiaper.IsEnabled = false;

			this.buttonSleep.IsEnabled = false;

			if(btnName!= "buttonTummy")
			{
				this.buttonTummy.FadeTo(0.5, 200);
			}
			if (btnName != "buttonBathing")
			{
				this.buttonBathing.FadeTo(0.5, 200);
			}
			if (btnName != "buttonFeeding")
			{
				this.buttonFeeding.FadeTo(0.5, 200);
			}
			if (btnName != "buttonDiaper")
			{
				this.buttonDiaper.FadeTo(0.5, 200);
			}
			if (btnName != "buttonSleep")
			{
				this.buttonSleep.FadeTo(0.5, 200);
			}
			if (btnName == "buttonTummy")
			{
				this.buttonTummy.IsEnabled = true;
			}
			if (btnName == "buttonSleep")
			{
				this.buttonSleep.IsEnabled = true;
			}
			if (btnName == "buttonBathing")
			{
				this.buttonBathing.IsEnabled = true;
			}
			if (btnName == "buttonFeeding")
			{
				this.buttonFeeding.IsEnabled = true;
			}
			if (btnName == "buttonDiaper")
			{
				this.buttonDiaper.IsEnabled = true;
			}
		}

		/// <summary>
		/// Undoes DisableMenu: all five buttons enabled and faded back to full opacity, again
		/// without awaiting the fades.
		/// </summary>
		public void EnableMenu()
		{
			this.buttonTummy.IsEnabled = true;
			this.buttonFeeding.IsEnabled = true;
			this.buttonBathing.IsEnabled = true;
			this.buttonDiaper.IsEnabled = true;

			this.buttonSleep.IsEnabled = true;

			this.buttonTummy.FadeTo(1, 200);
			this.buttonBathing.FadeTo(1, 200);
			this.buttonFeeding.FadeTo(1, 200);
			this.buttonDiaper.FadeTo(1, 200);
			this.buttonSleep.FadeTo(1, 200);
		}

		private async void CancelShare_Clicked(object sender, EventArgs e)
		{
			await closePopUps();
		}

		private async void SubmitShare_Clicked(object sender, EventArgs e)
		{
			await closePopUps();
		}
		/// <summary>
		/// closePopUps leaves the feedback frame at scale 0, so the ScaleTo here grows it to full
		/// size over 400 ms.
		/// </summary>
		private async void MenuItemFeedback_Activated(object sender, EventArgs e)
		{
			
			await closePopUps();

			this.FramePopupFeedback.IsEnabled = true;
			this.FramePopupFeedback.IsVisible = true;
			await this.FramePopupFeedback.ScaleTo(1, 400);
		}

		private async void CancelFeedback_Clicked(object sender, EventArgs e)
		{
			await closePopUps();
		}

		private async void SubmitFeedback_Clicked(object sender, EventArgs e)
		{
			await closePopUps();
		}

		/// <summary>
		/// Tapping star N turns stars 1 to N on and the rest off; the rating exists only in these
		/// image sources.
		/// </summary>
		private void imageStar1_Tapped(object sender, EventArgs e)
		{
			this.imageStar1.Source = "starOn.png";
			this.imageStar2.Source = "starOff.png";
			this.imageStar3.Source = "starOff.png";
			this.imageStar4.Source = "starOff.png";
			this.imageStar5.Source = "starOff.png";
		}
		private void imageStar2_Tapped(object sender, EventArgs e)
		{
			this.imageStar1.Source = "starOn.png";
			this.imageStar2.Source = "starOn.png";
			this.imageStar3.Source = "starOff.png";
			this.imageStar4.Source = "starOff.png";
			this.imageStar5.Source = "starOff.png";
		}
		private void imageStar3_Tapped(object sender, EventArgs e)
		{
			this.imageStar1.Source = "starOn.png";
			this.imageStar2.Source = "starOn.png";
			this.imageStar3.Source = "starOn.png";
			this.imageStar4.Source = "starOff.png";
			this.imageStar5.Source = "starOff.png";
		}
		private void imageStar4_Tapped(object sender, EventArgs e)
		{
			this.imageStar1.Source = "starOn.png";
			this.imageStar2.Source = "starOn.png";
			this.imageStar3.Source = "starOn.png";
			this.imageStar4.Source = "starOn.png";
			this.imageStar5.Source = "starOff.png";
		}
		private void imageStar5_Tapped(object sender, EventArgs e)
		{
			this.imageStar1.Source = "starOn.png";
			this.imageStar2.Source = "starOn.png";
			this.imageStar3.Source = "starOn.png";
			this.imageStar4.Source = "starOn.png";
			this.imageStar5.Source = "starOn.png";
		}



		/// <summary>
		/// A feedback or share frame counts as open at scale exactly 1, and the tip counts as open
		/// whenever its button is not at scale 1.
		/// </summary>
		public async void OnContent(object s, EventArgs e)
		{
			if(!AnimationBusy)
			{
				if (this.FramePopupFeedback.Scale == 1 || this.FramePopupShare.Scale == 1)
				{
					await closePopUps();
				}
				if (this.buttonTipUp.Scale != 1)
				{
					await this.FramePopupTip.ScaleTo(0, 200);
					this.FramePopupTip.IsVisible = false;
					this.FramePopupTip.IsEnabled = false;
					await this.buttonTipUp.ScaleTo(1, 100);

				}
				if (this.MenuPopUp.IsVisible)
				{
					this.MenuPopUp.IsVisible = false;
					this.DownTriangle1.IsVisible = false;
					this.DownTriangle2.IsVisible = false;
					this.DownTriangle3.IsVisible = false;
					this.DownTriangle4.IsVisible = false;
					this.DownTriangle5.IsVisible = false;

					// Each button's scale-back is awaited in turn, so the five run one after
					// another for about 500 ms.
					await this.buttonSleep.ScaleTo(1, 100);
					await this.buttonTummy.ScaleTo(1, 100);
					await this.buttonFeeding.ScaleTo(1, 100);
					await this.buttonBathing.ScaleTo(1, 100);
					await this.buttonDiaper.ScaleTo(1, 100);
				}
			}

			
		}

		/// <summary>
		/// Setting Scale directly to 1 clears any button's 0.9 selected state at once. Frames are
		/// hidden before scaling to 0 so they vanish immediately while the scale reset prepares
		/// them to grow in next time.
		/// </summary>
		private async Task closePopUps()
		{
			//closing submenu
			this.MenuPopUp.IsVisible = false;
			this.buttonSleep.Scale = 1;
			this.buttonBathing.Scale = 1;
			this.buttonDiaper.Scale = 1;
			this.buttonFeeding.Scale = 1;
			this.buttonTummy.Scale = 1;

			hideTriangles();

			//closing frames
			this.FramePopupTip.IsVisible = false;
			this.FramePopupTip.IsEnabled = false;
			await this.buttonTipUp.ScaleTo(1, 100);

			this.FramePopupFeedback.IsEnabled = false;
			this.FramePopupFeedback.IsVisible = false;
			await this.FramePopupFeedback.ScaleTo(0, 200);

			this.FramePopupShare.IsEnabled = false;
			this.FramePopupShare.IsVisible = false;
			await this.FramePopupShare.ScaleTo(0, 200);

		}
	}
}
