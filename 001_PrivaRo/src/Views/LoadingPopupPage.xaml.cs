using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopupPage : PopupPage
    {
        /// <summary>
        /// Holds the most recently constructed page; each new instance overwrites it, and nothing
        /// here clears it after the popup closes.
        /// </summary>
        public static LoadingPopupPage Instance;
        public LoadingPopupPage()
        {
            InitializeComponent();
            Instance = this;
            logo.FadeAnimationEnabled = false;


            // The handler only reads image metadata into locals and has no effect on the page.
            logo.Success += (sender, e) =>
            {
                var filepath = e.ImageInformation.FilePath;
                var origPixelHeight = e.ImageInformation.OriginalHeight;
                var origPixelWidth = e.ImageInformation.OriginalWidth;
            };
            logo.BitmapOptimizations = true;
        }

        /// <summary>
        /// Returning true swallows the back press so the popup stays until code closes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }

        public async Task Twist()
        {
            // At 90 degrees the grid is edge-on, so swapping the images here hides the change;
            // each half takes 250 ms.
            await Grilla.RotateYTo(90, 250); //vertical
            logo.IsVisible = false;
            circleok.IsVisible = true;
            await Grilla.RotateYTo(0, 250);
            // After the 500 ms flip, the check mark shows for one second before every popup
            // closes, this one included.
            await WaitAndExecute(1000, () =>
            {
                // Pops all popup pages in the PopupStack
                
                PopupNavigation.PopAllAsync(false);
                
            });
            

        }

        /// <param name="milisec">Tiempo que se espera</param>
        /// <param name="actionToExecute">Accion a ejecutar luego de la espera</param>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }
    }
}
