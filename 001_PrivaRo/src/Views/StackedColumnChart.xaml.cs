/*
 * Code-behind for a stacked column chart page that adjusts axis labels and navigation buttons by
 * the current view mode, then passes view changes and previous/next steps to the bound
 * StackedColumnChartViewModel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrivaRo.Infrastructure;


namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StackedColumnChart : ContentPage
    {
        /// <summary>
        /// Set in the constructor, so it holds the most recently constructed page and is null
        /// before the first one.
        /// </summary>
        public static StackedColumnChart Instance;
        public StackedColumnChart()
        {
            InitializeComponent();
            StackedGraph1.Title.Text = Utils.GraphType;
            Instance = this;
        }

        void ChangeViewButton(object sender, EventArgs e)
        {
            // Branches on the button text as it is before the view model runs; any other text
            // skips every branch.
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

            // Next is disabled after every view change.
            ButtonNext.IsEnabled = false;
            ((ViewModels.StackedColumnChartViewModel)this.BindingContext).ChangeViewMethod();
        }

        /// <summary>
        /// The cast fails if BindingContext is not a StackedColumnChartViewModel.
        /// </summary>
        void ButtonPreviousMethod(object sender, EventArgs e)
        {
            ((ViewModels.StackedColumnChartViewModel)this.BindingContext).PreviousWeekMethod();
        }
        void ButtonNextMethod(object sender, EventArgs e)
        {
            ((ViewModels.StackedColumnChartViewModel)this.BindingContext).NextWeekMethod();
        }
    }
}
