/*
 * Backs a page for logging a solid-food event: the user picks exactly one of four food categories,
 * a date, a time and an amount in ounces, then saves. The four Change methods act as a radio
 * group, flipping one flag and clearing the other three while restyling each button through bound
 * colour strings. SetCommand runs AddNewSolid, which checks a category and a parseable amount,
 * builds a Solid at the chosen local moment converted to UTC, and stores it through the app's unit
 * of work. After a successful save, if the app is online, a background synchronisation is started.
 */
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows.Input;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Services;
using Xamarin.Forms;
using PrivaRo.Views;

namespace PrivaRo.ViewModels
{
    /// <summary>
    /// Relies on the base class for IsBusy, TipLabelVisible, ErrorMessage, CloudService,
    /// NavigationService, IsValidEventTime and the error handlers used in AddNewSolid.
    /// </summary>
    public class SolidPageViewModel : AppMapViewModelBase
    {

        #region Members 

        /// <summary>
        /// Background colour string for each category button. The constructor sets "#754aa5" for
        /// the unselected state, and the Change methods switch a selected button to "Orange".
        /// </summary>
        string backgroundFruitBtn;
        string backgroundVeggieBtn;
        string backgroundMeatBtn;
        string backgroundOtherBtn;

        /// <summary>
        /// Text colour string for each category button. It is "#7f8287" while unselected and
        /// "White" while selected, always changed together with the matching background.
        /// </summary>
        string textColorFruitBtn;
        string textColorVeggieBtn;
        string textColorMeatBtn;
        string textColorOtherBtn;


        /// <summary>
        /// Category flags. The Change methods keep at most one of them true, and AddNewSolid
        /// requires at least one to be true before saving.
        /// </summary>
        bool isFruit;
        bool isVeggie;
        bool isMeat;
        bool isOther;

        /// <summary>
        /// Picker values that AddNewSolid joins into one local moment. _oz holds the raw text the
        /// user typed, which is parsed only when saving.
        /// </summary>
        DateTime _datePickerStartValue;
        TimeSpan _timePickerStartValue;
        string _oz;

        /// <summary>
        /// Read once in the constructor and exposed through the read-only Tip property, so it does
        /// not change while the page is open.
        /// </summary>
        private string _tip;

        /// <summary>
        /// Also passed to the base constructor. This copy is used for the validation alerts in
        /// AddNewSolid.
        /// </summary>
        IPageDialogService _dialogService;

        #endregion

        #region Properties 
        public ICommand IsFruitCommand { get; }
        public ICommand IsVeggieCommand { get; }
        public ICommand IsMeatCommand { get; }
        public ICommand IsOtherCommand { get; }


        public DateTime DatePickerStartValue
        {
            get => _datePickerStartValue;
            set => SetProperty(ref _datePickerStartValue, value);
        }

        public TimeSpan TimePickerStartValue
        {
            get => _timePickerStartValue;
            set => SetProperty(ref _timePickerStartValue, value);
        }

        public string Oz
        {
            get => _oz;
            set => SetProperty(ref _oz, value);
        }

        public bool IsFruit
        {
            get => isFruit;
            set => SetProperty(ref isFruit, value);
        }

        public bool IsVeggie
        {
            get => isVeggie;
            set => SetProperty(ref isVeggie, value);
        }

        public bool IsMeat
        {
            get => isMeat;
            set => SetProperty(ref isMeat, value);
        }

        public bool IsOther
        {
            get => isOther;
            set => SetProperty(ref isOther, value);
        }


        public string BackgroundFruitBtn
        {
            get => backgroundFruitBtn;
            set => SetProperty(ref backgroundFruitBtn, value);
        }

        public string BackgroundVeggieBtn
        {
            get => backgroundVeggieBtn;
            set => SetProperty(ref backgroundVeggieBtn, value);
        }

        public string BackgroundMeatBtn
        {
            get => backgroundMeatBtn;
            set => SetProperty(ref backgroundMeatBtn, value);
        }

        public string BackgroundOtherBtn
        {
            get => backgroundOtherBtn;
            set => SetProperty(ref backgroundOtherBtn, value);
        }


        public string TextColorFruitBtn
        {
            get => textColorFruitBtn;
            set => SetProperty(ref textColorFruitBtn, value);
        }

        public string TextColorVeggieBtn
        {
            get => textColorVeggieBtn;
            set => SetProperty(ref textColorVeggieBtn, value);
        }

        public string TextColorMeatBtn
        {
            get => textColorMeatBtn;
            set => SetProperty(ref textColorMeatBtn, value);
        }

        public string TextColorOtherBtn
        {
            get => textColorOtherBtn;
            set => SetProperty(ref textColorOtherBtn, value);
        }


        public ICommand ButtonLeftCommand { get; }
        public ICommand SetCommand { get; }

        public string Tip => _tip;

        #endregion

        #region Constructor 

        /// <summary>
        /// Assigns the backing fields directly instead of going through the property setters, so no
        /// change notifications fire during construction. The pickers start at the current local
        /// date and time, and every button starts unselected.
        /// </summary>
        public SolidPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _dialogService = dialogService;

            _tip = Utils.GetTip();

            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());

            // Both async commands wrap a lambda that the Command invokes without awaiting.
            // AddNewSolid therefore relies on its own IsBusy check and try block rather than on
            // the command.
            SetCommand = new Command(async () => await AddNewSolid());

            IsFruitCommand = new Command(() => ChangeIsFruit());

            IsVeggieCommand = new Command(() => ChangeIsVeggie());

            IsMeatCommand = new Command(() => ChangeIsMeat());

            IsOtherCommand = new Command(() => ChangeIsOther());


            backgroundFruitBtn = "#754aa5";
            backgroundVeggieBtn = "#754aa5";
            backgroundMeatBtn = "#754aa5";
            backgroundOtherBtn = "#754aa5";

            textColorFruitBtn = "#7f8287";
            textColorVeggieBtn = "#7f8287";
            textColorMeatBtn = "#7f8287";
            textColorOtherBtn = "#7f8287";

            _datePickerStartValue = DateTime.Now;
            _timePickerStartValue = DateTime.Now.TimeOfDay;
            _oz = string.Empty;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks run in order: busy guard, then category, then amount, then event-time validation.
        /// Each failed check shows its own alert and returns through the finally block without
        /// saving anything.
        /// </summary>
        public async Task AddNewSolid()
        {
            // IsBusy is only set to true after every check has passed, so this guard blocks repeat
            // saves while one is in progress but not while a validation alert is showing.
            if (IsBusy)
            {
                return;
            }

            try
            {
                if (IsMeat == true || IsFruit == true || IsVeggie == true || IsOther == true)
                {
                    double solidAmount;
                    // Parsing follows the current culture's number format. An empty Oz, the
                    // initial value, fails to parse and leads to the "Set the amount in Oz" alert,
                    // while "4.5" yields 4.5.
                    if (Double.TryParse(Oz, out solidAmount))
                    {
                        getFormattedTime(_timePickerStartValue);

                        // Keeps only the day from the date picker and adds the picked time of day.
                        // For example, a picked day plus a TimeSpan of 14:30 gives 14:30 on that
                        // day. ToUniversalTime treats a Local or Unspecified value as local time,
                        // so the stored value is that moment in UTC.
                        DateTime auxTime = DatePickerStartValue.Date.Add(TimePickerStartValue);
                        DateTime utcTime = auxTime.ToUniversalTime();

                        // Start and End are set to the same instant, so the solid is recorded as a
                        // single point in time. The current user and baby profile ids come from
                        // UserManager.
                        var solidobj = new Solid
                        {
                            Start = utcTime,
                            End = utcTime,
                            UserId = UserManager.UserObject.Id,
                            BabyProfileId = UserManager.BabyProfileObject.Id,
                            SolidAmount = solidAmount,
                            Fruit = IsFruit,
                            Meat = IsMeat,
                            Other = IsOther,
                            Veggie = IsVeggie,
                        };


                        // When this check fails, the alert shows whatever the base class placed in
                        // ErrorMessage.
                        if (IsValidEventTime(solidobj, EventTypes.Solid))
                        {
                            IsBusy = true;

                            // The loading popup goes up before the save so that the wait is
                            // covered. Both catch blocks pop all popups, so a failed save does not
                            // leave the popup on screen.
                            await PopupNavigation.PushAsync(new LoadingPopupPage());

                            await App.unitOfWork.SolidRepository.AddAsync(solidobj);

                            await LoadingPopupPage.Instance.Twist();

                            // App.OfflineMode is checked after the record is already stored
                            // locally, so an offline save still succeeds and is just not
                            // synchronised here.
                            if (!App.OfflineMode)// if user is online
                            {
                                // The sync runs on a separately started task that is not awaited,
                                // so this method finishes without waiting for it, and errors
                                // raised there do not reach the catch blocks below.
                                new Task(() => SyncManager.SyncronizeAll(CloudService)).Start();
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
                    await _dialogService.DisplayAlertAsync("Error", "Set fruit, veggie, meat or other", "OK");
                }
            }
            catch (UnauthorizedAccessException)
            {
                await PopupNavigation.PopAllAsync();

                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync();


                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
                TipLabelVisible = true;
            }
        }

        private async Task ButtonBackCommandMethod()
        {

            // Parameters are null; the modal page is popped without animation.
            await NavigationService.GoBackAsync(null, true, false);

        }

        /// <summary>
        /// Clicking a selected category deselects it. Clicking an unselected one selects it and
        /// clears any other selection. For example, with Fruit selected, this call sets IsVeggie
        /// true, restyles the Veggie button, and resets Fruit to false with unselected colours.
        /// </summary>
        private void ChangeIsVeggie()
        {

            if (IsVeggie == true)
            {
                IsVeggie = false;
                BackgroundVeggieBtn = "#754aa5";
                TextColorVeggieBtn = "#7f8287";
            }
            else
            {
                IsVeggie = true;
                BackgroundVeggieBtn = "Orange";
                TextColorVeggieBtn = "White";
            }

            // Each of the other flags is cleared together with its colours, which keeps the rule
            // that at most one category is selected. Since exactly one flag can be true
            // beforehand, at most one of these branches runs.
            if (IsFruit == true)
            {
                IsFruit = false;
                BackgroundFruitBtn = "#754aa5";
                TextColorFruitBtn = "#7f8287";
            }

            if (IsMeat == true)
            {
                IsMeat = false;
                BackgroundMeatBtn = "#754aa5";
                TextColorMeatBtn = "#7f8287";
            }
            if (IsOther == true)
            {
                IsOther = false;
                BackgroundOtherBtn = "#754aa5";
                TextColorOtherBtn = "#7f8287";
            }

        }
        /// <summary>
        /// Same toggle-and-clear pattern as ChangeIsVeggie, with Fruit as the toggled category.
        /// </summary>
        private void ChangeIsFruit()
        {
            if (IsFruit == true)
            {
                IsFruit = false;
                BackgroundFruitBtn = "#754aa5";
                TextColorFruitBtn = "#7f8287";
            }
            else
            {
                IsFruit = true;
                BackgroundFruitBtn = "Orange";
                TextColorFruitBtn = "White";
            }

            if (IsVeggie == true)
            {
                IsVeggie = false;
                BackgroundVeggieBtn = "#754aa5";
                TextColorVeggieBtn = "#7f8287";
            }

            if (IsMeat == true)
            {
                IsMeat = false;
                BackgroundMeatBtn = "#754aa5";
                TextColorMeatBtn = "#7f8287";
            }
          
            if (IsOther == true)
            {
                IsOther = false;
                BackgroundOtherBtn = "#754aa5";
                TextColorOtherBtn = "#7f8287";
            }


        }
        /// <summary>
        /// Same toggle-and-clear pattern, with Meat as the toggled category and the other three
        /// being reset.
        /// </summary>
        private void ChangeIsMeat()
        {
            if (IsMeat == true)
            {
                IsMeat = false;
                BackgroundMeatBtn = "#754aa5";
                TextColorMeatBtn = "#7f8287";
            }
            else
            {
                IsMeat = true;
                BackgroundMeatBtn = "Orange";
                TextColorMeatBtn = "White";
            }

            if (IsVeggie == true)
            {
                IsVeggie = false;
                BackgroundVeggieBtn = "#754aa5";
                TextColorVeggieBtn = "#7f8287";
            }
            if (IsFruit == true)
            {
                IsFruit = false;
                BackgroundFruitBtn = "#754aa5";
                TextColorFruitBtn = "#7f8287";
            }
          
            if (IsOther == true)
            {
                IsOther = false;
                BackgroundOtherBtn = "#754aa5";
                TextColorOtherBtn = "#7f8287";
            }

        }

        /// <summary>
        /// Same toggle-and-clear pattern, with Other as the toggled category. After any of the four
        /// methods runs, at most one category remains selected.
        /// </summary>
        private void ChangeIsOther()
        {

            if (IsOther == true)
            {
                IsOther = false;
                BackgroundOtherBtn = "#754aa5";
                TextColorOtherBtn = "#7f8287";
            }
            else
            {
                IsOther = true;
                BackgroundOtherBtn = "Orange";
                TextColorOtherBtn = "White";
            }

            if (IsVeggie == true)
            {
                IsVeggie = false;
                BackgroundVeggieBtn = "#754aa5";
                TextColorVeggieBtn = "#7f8287";
            }
            if (IsFruit == true)
            {
                IsFruit = false;
                BackgroundFruitBtn = "#754aa5";
                TextColorFruitBtn = "#7f8287";
            }
            if (IsMeat == true)
            {
                IsMeat = false;
                BackgroundMeatBtn = "#754aa5";
                TextColorMeatBtn = "#7f8287";
            }

        }

     
        #endregion Methods
    }
}
