/*
 * Code-behind for a page with a two-axis column chart; the constructor colours each series, axis
 * and caption in matching pairs (orange left, blue right) and publishes the page through a static
 * field, while button handlers forward work to the view model held in BindingContext.
 */
using PrivaRo.CustomToolbar;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedingMilkGraph : ContentPage
    {
        /// <summary>
        /// Assigned at the end of the constructor, so it refers to the most recently built page.
        /// </summary>
        public static FeedingMilkGraph Instance;
        public FeedingMilkGraph()
        {
            InitializeComponent();

            rightAxis.AxisLineStyle.StrokeColor = Color.Blue;
            rightAxis.AxisLineStyle.StrokeWidth = 5.0;
            rightAxis.LabelStyle.TextColor = Color.Blue;
            TheLabel.TextColor = Color.Blue;

            columnSeries1.Color = Color.Orange;
            columnSeries2.Color = Color.Blue;

            leftAxis.AxisLineStyle.StrokeColor = Color.Orange;
            leftAxis.AxisLineStyle.StrokeWidth = 5.0;
            leftAxis.LabelStyle.TextColor = Color.Orange;
            NursingText.TextColor = Color.Orange;

            Instance = this;
        }

        private void ChangeViewButton(object sender, System.EventArgs e)
        {
            // Sets the caption for the view after the current one (Daily→Weeks, Weekly→Months,
            // Monthly→Days); unmatched text skips these branches.
            if (ButtonViews.Text == "Daily")
            {
                PrimaryAxis1.LabelRotationAngle = -90;
                LabelBelow.Text = "Weeks";
                ButtonPrevious.IsEnabled = false;
            }
            else if (ButtonViews.Text == "Weekly")
            {
                PrimaryAxis1.LabelRotationAngle = 0;
                LabelBelow.Text = "Months";
            }
            else if (ButtonViews.Text == "Monthly")
            {
                LabelBelow.Text = "Days";
                ButtonPrevious.IsEnabled = true;
            }

            // Runs for every text, including unmatched text, before the view model changes view.
            ButtonNext.IsEnabled = false;

            (BindingContext as PrivaRo.ViewModels.FeedingMilkGraphViewModel).ChangeViewMethod();
        }

        private void ButtonNextMethod(object sender, System.EventArgs e)
        {
            (BindingContext as PrivaRo.ViewModels.FeedingMilkGraphViewModel).NextWeekMethod();
        }

        private void ButtonPreviousMethod(object sender, System.EventArgs e)
        {
            (BindingContext as PrivaRo.ViewModels.FeedingMilkGraphViewModel).PreviousWeekMethod();
        }
    }
}
