/*
 * Records a bottle feed from a formula-or-breast choice, an amount in ounces and a picked date and
 * time. The two toggle handlers keep the IsFormula and IsBreast flags and the bound colour strings
 * of both buttons in step, so at most one kind is chosen and the view shows which. AddNewBottle
 * reads those flags, the Oz text and the two picker values and builds a Bottle stamped in UTC. It
 * checks the Bottle with the base class's IsValidEventTime, stores it through App.unitOfWork and,
 * when online, starts a background sync.
 */
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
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
    public class BottlePageViewModel : AppMapViewModelBase
    {

        /// <summary>
        /// Kept in a field for the alerts in AddNewBottle; the same service is also passed to the
        /// base constructor.
        /// </summary>
        public IPageDialogService _dialogService;

        public ICommand IsFormulaCommand { get; }

        public ICommand IsBreastCommand { get; }

        public ICommand SetBottleCommand { get; }

        public DateTime DatePickerStartValue
        {
            get { return _datePickerStartValue; }
            set { SetProperty(ref _datePickerStartValue, value); }
        }
        public TimeSpan TimePickerStartValue
        {
            get { return _timePickerStartValue; }
            set { SetProperty(ref _timePickerStartValue, value); }
        }

        public string Oz
        {
            get { return _oz; }
            set { SetProperty(ref _oz, value); }
        }

        /// <summary>
        /// After any command, at most one of IsFormula and IsBreast is true, because each toggle
        /// handler clears the other flag.
        /// </summary>
        public bool IsFormula
        {
            get { return isFormula; }
            set { SetProperty(ref isFormula, value); }
        }

        public bool IsBreast
        {
            get { return isBreast; }
            set { SetProperty(ref isBreast, value); }
        }

        /// <summary>
        /// The view binds these four colour strings. "Orange" with "White" text marks the chosen
        /// button, and the two hex values mark a button that is not chosen.
        /// </summary>
        public string BackgroundFormulaBtn
        {
            get { return backgroundFormulaBtn; }
            set { SetProperty(ref backgroundFormulaBtn, value); }
        }

        public string BackgroundBreastBtn
        {
            get { return backgroundBreastBtn; }
            set { SetProperty(ref backgroundBreastBtn, value); }
        }

        public string TextColorFormulaBtn
        {
            get { return textColorFormulaBtn; }
            set { SetProperty(ref textColorFormulaBtn, value); }
        }

        public string TextColorBreastBtn
        {
            get { return textColorBreastBtn; }
            set { SetProperty(ref textColorBreastBtn, value); }
        }

        public ICommand ButtonLeftCommand { get; }

        private string backgroundFormulaBtn;
        private string backgroundBreastBtn;
        private string textColorFormulaBtn;
        private string textColorBreastBtn;
        private bool isFormula;
        private bool isBreast;
        private string _oz;
        private DateTime _datePickerStartValue;
        private TimeSpan _timePickerStartValue;

        /// <summary>
        /// Read-only: the tip is fetched once in the constructor and not refreshed by this class.
        /// </summary>
        public string Tip { get { return _tip; } }

        private string _tip;

        public BottlePageViewModel(INavigationService navigationService,
            IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _tip = Utils.GetTip();
            _dialogService = dialogService;

            // Each command wraps an async method in an async lambda, so the Command returns before
            // the awaited work finishes.
            ButtonLeftCommand = new Command(async () =>
            {
                await ButtonBackCommandMethod();
            });

            SetBottleCommand = new Command(async () =>
            {
                await AddNewBottle();
            });

            IsFormulaCommand = new Command(() =>
            {
                ChangeIsFormula();
            });

            IsBreastCommand = new Command(() =>
            {
                ChangeIsBreast();
            });
            // Buttons start unselected, in the same colours the toggle handlers restore when a
            // flag is cleared.
            backgroundFormulaBtn = "#754aa5";
            backgroundBreastBtn = "#754aa5";
            textColorFormulaBtn = "#7f8287";
            textColorBreastBtn = "#7f8287";
            // Date and time pickers start at the current local moment. The date keeps its
            // time-of-day part here; the save takes only its date part.
            _datePickerStartValue = DateTime.Now;
            _timePickerStartValue = DateTime.Now.TimeOfDay;
            // An empty amount fails double.TryParse, so saving before typing a number shows the
            // "Set the amount in Oz" alert.
            _oz = string.Empty;
        }

        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, true, false);
            return;
        }

        public async Task AddNewBottle()
        {

            // Stops a second tap from starting another save while one is running; IsBusy is only
            // set after validation passes.
            if (IsBusy)
                return;
            try
            {

                // The choice is checked first, then the amount, then the time, with one alert for
                // the first step that fails.
                if (isFormula || IsBreast)
                {
                    double ozToSave;
                    // Parsing uses the current culture, e.g. "4.5" gives 4.5 where the decimal
                    // separator is a dot; the only check on the amount is that it parses.
                    if (double.TryParse(Oz, out ozToSave))
                    {
                        getFormattedTime(_timePickerStartValue);

                        // DatePicker's value plus the picker time of day, e.g. 3 May 00:00 + 14:30
                        // = 3 May 14:30 local. Only the date part is taken, as the date may still
                        // carry a time of day.
                        DateTime newTime = DatePickerStartValue.Date.Add(TimePickerStartValue);
                        // The combined value is treated as local time and converted, e.g. 14:30 at
                        // UTC+2 becomes 12:30 UTC. Start and End get the same instant, so a feed
                        // is stored as a point in time.
                        DateTime newTimeUniversal = newTime.ToUniversalTime();
                        Bottle auxFeed = new Bottle()
                        {
                            Start = newTimeUniversal,
                            End = newTimeUniversal,
                            UserId = UserManager.UserObject.Id,
                            BabyProfileId = UserManager.BabyProfileObject.Id,
                            BottleAmount = ozToSave,
                            Breast = isBreast,
                            Formula = isFormula
                        };
                        // Validation runs on the finished UTC entity; on failure the base class's
                        // ErrorMessage is shown.
                        if (IsValidEventTime(auxFeed, EventTypes.Bottle))
                        {
                            // The busy flag and loading popup are set only here, just before the
                            // write.
                            IsBusy = true;
                            await PopupNavigation.PushAsync(new LoadingPopupPage());
                            await App.unitOfWork.BottleRepository.AddAsync(auxFeed);

                            await LoadingPopupPage.Instance.Twist();

                            // The sync runs on a separate task that is not awaited, so an
                            // exception thrown inside it does not reach the catch blocks below.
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
                            await _dialogService.DisplayAlertAsync("Error", ErrorMessage, "OK");
                        }
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync("Error", "Set the amount in Oz", "OK");
                    }
                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", "Set breast or formula", "OK");
                }



            }
            catch (UnauthorizedAccessException)
            {
                // Popping every popup removes the loading popup when the failure came after it was
                // pushed.
                await PopupNavigation.PopAllAsync();
                NotifyUnauthenticated();

            }
            catch (Exception x)
            {
                await PopupNavigation.PopAllAsync();
                HandleException(x);
            }
            finally
            {
                // Runs on every path, including the early alerts, so the busy flag is cleared and
                // the tip label shown whatever the outcome.
                IsBusy = false;
                TipLabelVisible = true;
            }
        }

        /// <summary>
        /// Toggles breast, then always clears formula. Example: with formula chosen, a tap on
        /// breast turns breast on and formula off; a second tap on breast leaves both off.
        /// </summary>
        private void ChangeIsBreast()
        {
            if (IsBreast == true)
            {
                IsBreast = false;
                BackgroundBreastBtn = "#754aa5";
                TextColorBreastBtn = "#7f8287";
            }
            else
            {
                IsBreast = true;
                BackgroundBreastBtn = "Orange";
                TextColorBreastBtn = "White";
            }

            if (IsFormula == true)
            {
                IsFormula = false;
                BackgroundFormulaBtn = "#754aa5";
                TextColorFormulaBtn = "#7f8287";
            }
        }

        /// <summary>
        /// ChangeIsBreast with the roles swapped. Together the two handlers keep the choice
        /// exclusive but still allow neither kind to be chosen.
        /// </summary>
        private void ChangeIsFormula()
        {
            if (IsFormula == true)
            {
                IsFormula = false;
                BackgroundFormulaBtn = "#754aa5";
                TextColorFormulaBtn = "#7f8287";
            }
            else
            {
                IsFormula = true;
                BackgroundFormulaBtn = "Orange";
                TextColorFormulaBtn = "White";
            }

            if (IsBreast == true)
            {
                IsBreast = false;
                BackgroundBreastBtn = "#754aa5";
                TextColorBreastBtn = "#7f8287";
            }
        }

    }
}
