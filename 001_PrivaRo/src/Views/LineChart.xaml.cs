using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrivaRo.ViewModels;
using PrivaRo.Infrastructure;
using System.Linq;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineChart : ContentPage
    {
        /// <summary>
        /// Holds the most recently constructed page, since the constructor overwrites it on every
        /// new LineChart.
        /// </summary>
        public static LineChart Instance; // singleton

        public LineChart()
        {
            InitializeComponent();
            // The chart title is read from Utils.GraphType once, at construction, so a later
            // change to GraphType does not reach a page that already exists.
            LineGraph1.Title.Text = Utils.GraphType;

            Instance = this; // singleton
        }

        // Change the view to daily, weekly or monthly depending on button text
        void ChangeViewButton(object sender, EventArgs e)
        {
            // The button text names the current view. Each branch sets the axis title for the view
            // the viewmodel switches to next, so Daily leads to weeks, Weekly to months and
            // Monthly to days.
            if (ButtonViews.Text == "Daily")
            {
                PrimaryAxis1.LabelRotationAngle = -90;
                LabelBelow.Text = "Weeks";
                ButtonNext.IsEnabled = false;
                ButtonPrevious.IsEnabled = false;
            }
            else if(ButtonViews.Text == "Weekly")
            {
                PrimaryAxis1.LabelRotationAngle = 0;
                LabelBelow.Text = "Months";
                ButtonNext.IsEnabled = false;
                ButtonPrevious.IsEnabled = false;
            }
            else if (ButtonViews.Text == "Monthly")
            {
                // Monthly leaves the label rotation alone, so the -90 or 0 set by an earlier
                // switch carries over.
                LabelBelow.Text = "Days";
                ButtonNext.IsEnabled = false;
                ButtonPrevious.IsEnabled = true;
            }
            ((LineChartViewModel)BindingContext).ChangeViewMethod();
        }

        // Call NextWeekMethod from the viewmodel in order to get the next week stats
        void ButtonNextMethod(object sender, EventArgs e)
        {
            ((LineChartViewModel)BindingContext).NextWeekMethod();
        }

        // Call PreviousWeekMethod from the viewmodel in order to get the week stats before the current one
        void ButtonPreviousMethod(object sender, EventArgs e)
        {
            ((LineChartViewModel)BindingContext).PreviousWeekMethod();
        }
    }
}
