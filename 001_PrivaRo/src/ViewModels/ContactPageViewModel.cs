/*
 * Backs the contact form. Name and email start from the signed-in user, the user picks one of
 * three fixed subjects and writes a message, and SendCommand posts the result. A send runs in
 * order: validation, mapping the subject text to an id string, a loading popup while the request
 * runs, then either navigating back or showing an error. IsBusy blocks a second send while one is
 * in flight, and the finally block clears it in every outcome. Choosing a subject closes every
 * open popup.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Models;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Views;

namespace PrivaRo.ViewModels
{
	public class ContactPageViewModel : AppMapViewModelBase
    {
		private string _name;
		private string _email;
		private string _message;
        private string _subject;

        /// <summary>
        /// Assigned in the constructor, so it points at the most recently created contact view
        /// model.
        /// </summary>
        public static ContactPageViewModel Instance;
		public Command ButtonLeftCommand { get; set; }
		public Command SendCommand { get; set; }

		public IPageDialogService _dialogService;

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                SetProperty(ref _email, value);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value);
            }
        }

        public string SelectedRelationship { get; set; }

        private int relationshipSelectedIndex;
        public int RelationshipSelectedIndex
        {
            get { return relationshipSelectedIndex; }
            set
            {
                // An index of -1 or an unchanged index is ignored, so SelectedRelationship keeps
                // its last value.
                if (value != -1 && relationshipSelectedIndex != value)
                {
                    // The index must be inside Subjects, otherwise the indexer throws
                    // before the new index is stored.
                    SelectedRelationship = Subjects[value];
                    SetProperty(ref relationshipSelectedIndex, value);
                }
            }
        }

        public List<string> _subjects;
        public List<string> Subjects
        {
            get
            {
                return _subjects;
            }
            set
            {
                SetProperty(ref _subjects, value);
            }
        }


        private string _selectedSubject;
        public string SelectedSubject
        {
            get { return _selectedSubject; }
            set
            {
                // The new subject is stored first, and then the popup stack is cleared; that pop
                // is started but not awaited.
                SetProperty(ref _selectedSubject, value);
                PopupNavigation.PopAllAsync(true);
            }
        }


        public ContactPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // If reading the signed-in user throws, the rest of this block is skipped and the
            // exception goes to the shared handler.
            try
            {
                _name = UserManager.UserObject.UserName;
                _email = UserManager.UserObject.Email;
                _message = string.Empty;
                ButtonLeftCommand = new Command(async () => await TapCommandMethod());
                SendCommand = new Command(async () => await SendCommandMethod());
                _dialogService = dialogService;
                _subjects = new List<string> { "Technical issues with app", "Feedback or suggestions regarding app", "Other" };
                Instance = this;
                // ValidContactUsForm compares against this exact placeholder text to detect that
                // no subject was chosen, so the two strings must match.
                _selectedSubject = "Select subject";
            }
            catch (Exception e)
            {
                ExceptionHandling.HandleException(e);
            }
        }


        private async Task TapCommandMethod()
        {
            await NavigationService.GoBackAsync(null, null, true);
        }

        private async Task SendCommandMethod()
        {
            // A tap while a send is running returns at once. IsBusy is set only after validation
            // passes, so an invalid form never marks the view model busy.
            if(IsBusy)
                return;
            try
            {
                if (ValidContactUsForm())
                {
                    string subjectOption = SelectedSubjectOption();
                    // The name sent is always the signed-in user's name, not the editable Name
                    // property, while Email comes from the property.
                    ContactUs contactUs = new ContactUs { Email = Email, Name = UserManager.UserObject.UserName, Message = Message,ContactUsSubjectId =subjectOption, UserId = UserManager.UserObject.Id };
                    IsBusy = true;
                    
                    await PopupNavigation.PushAsync(new LoadingPopupPage(),true);
                    // A null result means the message was not taken; the popup is closed before
                    // the alert and the page stays so the user can send again.
                    var result = await CloudService.InvokeApiAsync("/tables/ContactUs", contactUs, HttpMethod.Post);
                    if (result != null)
                    {
                        // On success the loading popup runs its Twist step before the page goes
                        // back, so the popup is not popped here.
                        await LoadingPopupPage.Instance.Twist();
                        await NavigationService.GoBackAsync(null, true, true);
                    }
                    else
                    {
                        await PopupNavigation.PopAllAsync(true);
                        await _dialogService.DisplayAlertAsync("Error", "Unable to send message", "OK");
                    }
                } 
            }
            catch (System.UnauthorizedAccessException)
            {
                await PopupNavigation.PopAllAsync(true);
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                HandleException(ex);
            }
            finally
            {
                // This runs after every outcome, including the early validation failure, so the
                // tip label becomes visible after each tap that gets past the IsBusy check.
                IsBusy = false;
                TipLabelVisible = true;
            }
        }

        /// <summary>
        /// Collects one bullet line per problem so the user sees every issue in a single alert. For
        /// example, a blank email plus no chosen subject gives two lines and returns false. The
        /// email regex runs only when the trimmed email is non-empty, and it matches against the
        /// lower-cased text. The alert is started without awaiting, and false is returned at once.
        /// </summary>
        private bool ValidContactUsForm()
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (String.IsNullOrEmpty(Email.Trim()))
            {
                stringBuilder.Append("• Please insert your email." + Environment.NewLine);
            }
            else if (!Regex.IsMatch(Email.Trim().ToLower(), Utils.emailRegex))
            {
                stringBuilder.Append("• That email doesn't look right. Please try again." + Environment.NewLine);
            }

            if (String.IsNullOrEmpty(Message.Trim()))
            {
                stringBuilder.Append("• Please write a message." + Environment.NewLine);
            }

            if (SelectedSubject == "Select subject")
            {
                stringBuilder.Append("• Please select a subject." + Environment.NewLine);
            }

            if (!String.IsNullOrEmpty(stringBuilder.ToString()))
            {

                Application.Current.MainPage.DisplayAlert("Information:", stringBuilder.ToString(), "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the three texts in _subjects to "1", "2" and "3". For example, "Other" gives "3".
        /// Any other text, including the "Select subject" placeholder, gives an empty string, so
        /// these cases must stay identical to the list entries.
        /// </summary>
        private string SelectedSubjectOption()
        {
            switch (SelectedSubject)
            {
                case "Technical issues with app":
                    return "1";
                case "Feedback or suggestions regarding app":
                    return "2";
                case "Other":
                    return "3";
                default:
                    return "";
            }
        }
        
    }

}
