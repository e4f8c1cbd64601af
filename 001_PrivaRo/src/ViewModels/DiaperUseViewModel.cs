/*
 * Records a diaper change from two independent toggle buttons, for pee and poop, and a picked date
 * and time. Both flags may be on at once, but the save needs at least one. SaveDiaperUse turns the
 * flags and picker values into a Diaper stamped in UTC and validates its time with the base
 * class's IsValidEventTime. It writes the Diaper through App.unitOfWork under a loading popup and,
 * when online, starts a background sync. The constructor also sets IsEnabled to false in offline
 * mode for the view to bind to.
 */
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PrivaRo.Helpers;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Services;
using PrivaRo.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class DiaperUseViewModel : AppMapViewModelBase
    {
        public IPageDialogService _dialogService;

        private string _tip;
        public string Tip { get { return _tip; } }

        private double _fontSizeTip;
        public double FontSizeTip
        {
            get { return _fontSizeTip; }
            set { SetProperty(ref _fontSizeTip, value); }
        }

        /// <summary>
        /// Only the Date part of this value is used on save; its time of day is replaced by
        /// TimePickerValue.
        /// </summary>
        private DateTime datePickerValue;
        public DateTime DatePickerValue { get { return datePickerValue; } set { SetProperty(ref datePickerValue, value); } }
        private TimeSpan timePickerValue;
        public TimeSpan TimePickerValue { get { return timePickerValue; } set { SetProperty(ref timePickerValue, value); } }

        private bool isPee;
        private bool isPoop;
        private string backgroundPeeBtn;
        private string backgroundPoopBtn;

        private string textColorPeeBtn;
        private string textColorPoopBtn;

        /// <summary>
        /// The view binds these colour strings. "Orange" with "White" text marks a selected toggle,
        /// and the hex pair marks an unselected one, matching the constructor's starting values.
        /// </summary>
        public string TextColorPeeBtn
        {
            get { return textColorPeeBtn; }
            set { SetProperty(ref textColorPeeBtn, value); }
        }
        public string TextColorPoopBtn
        {
            get { return textColorPoopBtn; }
            set { SetProperty(ref textColorPoopBtn, value); }
        }

        public string BackgroundPeeBtn
        {
            get { return backgroundPeeBtn; }
            set { SetProperty(ref backgroundPeeBtn, value); }
        }
        public string BackgroundPoopBtn
        {
            get { return backgroundPoopBtn; }
            set { SetProperty(ref backgroundPoopBtn, value); }
        }

        /// <summary>
        /// The toggle handlers flip each flag without touching the other, and the save requires at
        /// least one of the two to be true.
        /// </summary>
        public bool IsPee
        {
            get { return isPee; }
            set { SetProperty(ref isPee, value); }
        }
        public bool IsPoop
        {
            get { return isPoop; }
            set { SetProperty(ref isPoop, value); }
        }

        public ICommand ButtonSaveCommand { get; }
        public ICommand IsPeeCommand { get; }

        public ICommand IsPoopCommand { get; }

        public ICommand ButtonLeftCommand { get; }


        /// <summary>
        /// Starts true. In offline mode the constructor writes the field directly, so no change
        /// notification is raised.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public DiaperUseViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _tip = Utils.GetTip();
            _dialogService = dialogService;



            isPee = IsPee;
            isPoop = IsPoop;
            // Pickers start at the current local moment.
            datePickerValue = DateTime.Now;
            timePickerValue = DateTime.Now.TimeOfDay;
            // Both toggles start unselected, in the colours the handlers restore on deselect.
            backgroundPeeBtn = "#754aa5";
            backgroundPoopBtn = "#754aa5";
            textColorPeeBtn = "#7f8287";
            textColorPoopBtn = "#7f8287";



            // Async lambdas start the awaited methods, and each Command returns before its method
            // finishes.
            ButtonSaveCommand = new Command(async () =>
            {
                await SaveDiaperUse();
            });

            IsPeeCommand = new Command(() =>
            {
                ChangeIsPee();
            });
            IsPoopCommand = new Command(() =>
            {
                ChangeIsPoop();
            });

            ButtonLeftCommand = new Command(async () =>
            {
                await ButtonBackCommandMethod();
            });

            if (App.OfflineMode == true)
            {
                _isEnabled = false;
            }
        }
        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, animated: true);
            return;
        }
        /// <summary>
        /// Flips poop only and leaves pee alone, e.g. tapping pee and then poop leaves both
        /// selected.
        /// </summary>
        private void ChangeIsPoop()
        {
            if (IsPoop == true)
            {
                IsPoop = false;
                BackgroundPoopBtn = "#754aa5";
                TextColorPoopBtn = "#7f8287";
            }
            else
            {
                IsPoop = true;
                BackgroundPoopBtn = "Orange";
                TextColorPoopBtn = "White";
            }
        }

        private void ChangeIsPee()
        {
            if (IsPee == true)
            {
                IsPee = false;
                BackgroundPeeBtn = "#754aa5";
                TextColorPeeBtn = "#7f8287";
            }
            else
            {
                IsPee = true;
                BackgroundPeeBtn = "Orange";
                TextColorPeeBtn = "White";
            }
        }

        private async Task SaveDiaperUse()
        {
            // Stops a second save from starting while one is running.
            if (IsBusy)
                return;
            // This check sits before the try, so its alert path skips the finally block and leaves
            // IsBusy untouched.
            if (!IsPee && !IsPoop)
            {
                await _dialogService.DisplayAlertAsync("Error", "Must select Pee or Poop", "OK");
                return;
            }
            try
            {
                getFormattedTime(TimePickerValue);
                IsBusy = true;

                // The picker's date plus the picked time of day, e.g. 3 May + 07:15 = 3 May 07:15
                // local, is then converted to UTC. Start and End are equal, so a change is stored
                // as one instant.
                DateTime newTime = DatePickerValue.Date.Add(TimePickerValue);
                DateTime newTimeUniversal = newTime.ToUniversalTime();
                Diaper newDiaper = new Diaper
                {
                    Pee = IsPee,
                    Poop = IsPoop,
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    Start = newTimeUniversal,
                    End = newTimeUniversal
                };
                // Any validation failure shows the fixed future-time message.
                if (IsValidEventTime(newDiaper, EventTypes.Diaper))
                {
                    IsBusy = true;
                    await PopupNavigation.PushAsync(new LoadingPopupPage());

                    await App.unitOfWork.DiaperRepository.AddAsync(newDiaper);

                    await LoadingPopupPage.Instance.Twist();

                    // The sync runs on a task that is not awaited. The local write has already
                    // finished, and exceptions inside the task do not reach the catches here.
                    if (App.OfflineMode == false)
                    {
                        System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                        {
                            SyncManager.SyncronizeAll(CloudService);
                        });
                        t.Start();
                    }

                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", "Can not insert future times", "OK");
                }


            }
            catch (UnauthorizedAccessException)
            {
                // Removes the loading popup when it was pushed before the failure.
                await PopupNavigation.PopAllAsync();
                NotifyUnauthenticated();
                return;
            }
            catch (Exception x)
            {
                await PopupNavigation.PopAllAsync();
                HandleException(x);
                return;
            }
            finally
            {
                // Clears the busy flag after success, validation failure and exceptions alike.
                IsBusy = false;
            }
        }
    }
}
