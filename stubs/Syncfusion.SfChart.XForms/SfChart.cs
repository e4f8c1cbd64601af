// Stand-in for Syncfusion.SfChart.XForms.SfChart and its title, legend and behaviours: a plain
// Xamarin.Forms view that holds its parts as bindable properties. Nothing is drawn (no renderer),
// so GetStream gives a blank PNG of the chart's size.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// A chart: title, axes, legend, behaviours and series. Its binding context is passed on to
    /// every part, as the parts are not in the visual tree.
    /// </summary>
    public class SfChart : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(ChartTitle), typeof(SfChart), null,
            propertyChanged: OnPartChanged, defaultValueCreator: b => new ChartTitle());

        public static readonly BindableProperty PrimaryAxisProperty = BindableProperty.Create(
            nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty SecondaryAxisProperty = BindableProperty.Create(
            nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty LegendProperty = BindableProperty.Create(
            nameof(Legend), typeof(ChartLegend), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty SeriesProperty = BindableProperty.Create(
            nameof(Series), typeof(ChartSeriesCollection), typeof(SfChart), null, propertyChanged: OnCollectionChanged);

        public static readonly BindableProperty ChartBehaviorsProperty = BindableProperty.Create(
            nameof(ChartBehaviors), typeof(ChartBehaviorCollection), typeof(SfChart), null, propertyChanged: OnCollectionChanged);

        public SfChart()
        {
            Series = new ChartSeriesCollection();
            ChartBehaviors = new ChartBehaviorCollection();
        }

        public ChartTitle Title
        {
            get { return (ChartTitle)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ChartAxis PrimaryAxis
        {
            get { return (ChartAxis)GetValue(PrimaryAxisProperty); }
            set { SetValue(PrimaryAxisProperty, value); }
        }

        public ChartAxis SecondaryAxis
        {
            get { return (ChartAxis)GetValue(SecondaryAxisProperty); }
            set { SetValue(SecondaryAxisProperty, value); }
        }

        public ChartLegend Legend
        {
            get { return (ChartLegend)GetValue(LegendProperty); }
            set { SetValue(LegendProperty, value); }
        }

        public ChartSeriesCollection Series
        {
            get { return (ChartSeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public ChartBehaviorCollection ChartBehaviors
        {
            get { return (ChartBehaviorCollection)GetValue(ChartBehaviorsProperty); }
            set { SetValue(ChartBehaviorsProperty, value); }
        }

        /// <summary>
        /// The chart as a PNG picture. With no renderer the picture is blank (white), of the size
        /// the chart was laid out at, or of its requested size, or 1x1 when it has neither.
        /// </summary>
        public Stream GetStream()
        {
            int width = (int)(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : 1);
            int height = (int)(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 1);
            return BlankPng.Create(System.Math.Max(width, 1), System.Math.Max(height, 1));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassContext();
        }

        static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChartContext.Pass(bindable, newValue as BindableObject);
        }

        static void OnCollectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (SfChart)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= chart.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += chart.OnItemsChanged;
            chart.PassContext();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PassContext();
        }

        void PassContext()
        {
            ChartContext.Pass(this, Title);
            ChartContext.Pass(this, PrimaryAxis);
            ChartContext.Pass(this, SecondaryAxis);
            ChartContext.Pass(this, Legend);
            if (Series != null)
                foreach (ChartSeries series in Series)
                    ChartContext.Pass(this, series);
            if (ChartBehaviors != null)
                foreach (ChartBehavior behavior in ChartBehaviors)
                    ChartContext.Pass(this, behavior);
        }
    }

    /// <summary>The series of a chart.</summary>
    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    /// <summary>The behaviours (zoom, pan...) of a chart.</summary>
    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    /// <summary>Base of the chart behaviours.</summary>
    public abstract class ChartBehavior : BindableObject
    {
    }

    /// <summary>Lets the user zoom and pan the chart.</summary>
    public class ChartZoomPanBehavior : ChartBehavior
    {
        public static readonly BindableProperty EnablePanningProperty = BindableProperty.Create(
            nameof(EnablePanning), typeof(bool), typeof(ChartZoomPanBehavior), true);

        public bool EnablePanning
        {
            get { return (bool)GetValue(EnablePanningProperty); }
            set { SetValue(EnablePanningProperty, value); }
        }
    }

    /// <summary>The title shown above the chart.</summary>
    public class ChartTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(ChartTitle), null);

        public static readonly BindableProperty FontProperty = BindableProperty.Create(
            nameof(Font), typeof(Font), typeof(ChartTitle), default(Font));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }
    }

    /// <summary>Where the legend is docked.</summary>
    public enum LegendPlacement
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>The legend of the chart's series.</summary>
    public class ChartLegend : BindableObject
    {
        public static readonly BindableProperty ToggleSeriesVisibilityProperty = BindableProperty.Create(
            nameof(ToggleSeriesVisibility), typeof(bool), typeof(ChartLegend), false);

        public static readonly BindableProperty DockPositionProperty = BindableProperty.Create(
            nameof(DockPosition), typeof(LegendPlacement), typeof(ChartLegend), LegendPlacement.Top);

        public bool ToggleSeriesVisibility
        {
            get { return (bool)GetValue(ToggleSeriesVisibilityProperty); }
            set { SetValue(ToggleSeriesVisibilityProperty, value); }
        }

        public LegendPlacement DockPosition
        {
            get { return (LegendPlacement)GetValue(DockPositionProperty); }
            set { SetValue(DockPositionProperty, value); }
        }
    }

    /// <summary>
    /// Chart parts are not in the visual tree, so each part gives its own parts the binding
    /// context it has.
    /// </summary>
    internal static class ChartContext
    {
        internal static void Pass(BindableObject parent, BindableObject part)
        {
            if (part != null)
                BindableObject.SetInheritedBindingContext(part, parent.BindingContext);
        }
    }
}
