// Stand-in for the Syncfusion.SfChart.XForms series (ChartSeries, CartesianSeries, ColumnSeries,
// StackingColumnSeries, LineSeries) and ChartDataMarker: bindable objects holding the data source,
// binding paths and looks the XAML and code set. Nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>The icon a series shows in the legend.</summary>
    public enum ChartLegendIcon
    {
        /// <summary>
        /// Only three icons exist here; Syncfusion's enum has more shapes, such as Diamond and
        /// Triangle.
        /// </summary>
        SeriesType,
        Circle,
        Rectangle
    }

    /// <summary>
    /// Base of the series: the items (ItemsSource) and the paths of their x and y values.
    /// </summary>
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(object), typeof(ChartSeries), null);

        public static readonly BindableProperty XBindingPathProperty = BindableProperty.Create(
            nameof(XBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty YBindingPathProperty = BindableProperty.Create(
            nameof(YBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            nameof(Label), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty LegendIconProperty = BindableProperty.Create(
            nameof(LegendIcon), typeof(ChartLegendIcon), typeof(ChartSeries), ChartLegendIcon.SeriesType);

        public static readonly BindableProperty EnableTooltipProperty = BindableProperty.Create(
            nameof(EnableTooltip), typeof(bool), typeof(ChartSeries), false);

        public static readonly BindableProperty EnableAnimationProperty = BindableProperty.Create(
            nameof(EnableAnimation), typeof(bool), typeof(ChartSeries), false);

        public static readonly BindableProperty IsVisibleOnLegendProperty = BindableProperty.Create(
            nameof(IsVisibleOnLegend), typeof(bool), typeof(ChartSeries), true);

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string XBindingPath
        {
            get { return (string)GetValue(XBindingPathProperty); }
            set { SetValue(XBindingPathProperty, value); }
        }

        public string YBindingPath
        {
            get { return (string)GetValue(YBindingPathProperty); }
            set { SetValue(YBindingPathProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ChartLegendIcon LegendIcon
        {
            get { return (ChartLegendIcon)GetValue(LegendIconProperty); }
            set { SetValue(LegendIconProperty, value); }
        }

        public bool EnableTooltip
        {
            get { return (bool)GetValue(EnableTooltipProperty); }
            set { SetValue(EnableTooltipProperty, value); }
        }

        public bool EnableAnimation
        {
            get { return (bool)GetValue(EnableAnimationProperty); }
            set { SetValue(EnableAnimationProperty, value); }
        }

        public bool IsVisibleOnLegend
        {
            get { return (bool)GetValue(IsVisibleOnLegendProperty); }
            set { SetValue(IsVisibleOnLegendProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }

    /// <summary>
    /// A series drawn on x and y axes; YAxis, when set, is the axis it is measured against instead
    /// of the chart's secondary axis.
    /// </summary>
    public abstract class CartesianSeries : ChartSeries
    {
        public static readonly BindableProperty YAxisProperty = BindableProperty.Create(
            nameof(YAxis), typeof(ChartAxis), typeof(CartesianSeries), null,
            propertyChanged: (b, o, n) => ChartContext.Pass(b, n as BindableObject));

        public ChartAxis YAxis
        {
            get { return (ChartAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.Pass(this, YAxis);
        }
    }

    /// <summary>A column (bar) series.</summary>
    public class ColumnSeries : CartesianSeries
    {
    }

    /// <summary>A column series stacked on the other stacking series of the same category.</summary>
    public class StackingColumnSeries : CartesianSeries
    {
    }

    /// <summary>A line series, with optional markers at its points.</summary>
    public class LineSeries : CartesianSeries
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(
            nameof(StrokeWidth), typeof(double), typeof(LineSeries), 1d);

        public static readonly BindableProperty DataMarkerProperty = BindableProperty.Create(
            nameof(DataMarker), typeof(ChartDataMarker), typeof(LineSeries), null,
            propertyChanged: (b, o, n) => ChartContext.Pass(b, n as BindableObject));

        public double StrokeWidth
        {
            get { return (double)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }

        public ChartDataMarker DataMarker
        {
            get { return (ChartDataMarker)GetValue(DataMarkerProperty); }
            set { SetValue(DataMarkerProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.Pass(this, DataMarker);
        }
    }

    /// <summary>The markers and labels shown at a series' points.</summary>
    public class ChartDataMarker : BindableObject
    {
        public static readonly BindableProperty ShowMarkerProperty = BindableProperty.Create(
            nameof(ShowMarker), typeof(bool), typeof(ChartDataMarker), false);

        public static readonly BindableProperty ShowLabelProperty = BindableProperty.Create(
            nameof(ShowLabel), typeof(bool), typeof(ChartDataMarker), true);

        public static readonly BindableProperty MarkerColorProperty = BindableProperty.Create(
            nameof(MarkerColor), typeof(Color), typeof(ChartDataMarker), Color.Default);

        public static readonly BindableProperty MarkerBorderColorProperty = BindableProperty.Create(
            nameof(MarkerBorderColor), typeof(Color), typeof(ChartDataMarker), Color.Default);

        public static readonly BindableProperty MarkerHeightProperty = BindableProperty.Create(
            nameof(MarkerHeight), typeof(double), typeof(ChartDataMarker), 0d);

        public static readonly BindableProperty MarkerWidthProperty = BindableProperty.Create(
            nameof(MarkerWidth), typeof(double), typeof(ChartDataMarker), 0d);

        public bool ShowMarker
        {
            get { return (bool)GetValue(ShowMarkerProperty); }
            set { SetValue(ShowMarkerProperty, value); }
        }

        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public Color MarkerColor
        {
            get { return (Color)GetValue(MarkerColorProperty); }
            set { SetValue(MarkerColorProperty, value); }
        }

        public Color MarkerBorderColor
        {
            get { return (Color)GetValue(MarkerBorderColorProperty); }
            set { SetValue(MarkerBorderColorProperty, value); }
        }

        public double MarkerHeight
        {
            get { return (double)GetValue(MarkerHeightProperty); }
            set { SetValue(MarkerHeightProperty, value); }
        }

        public double MarkerWidth
        {
            get { return (double)GetValue(MarkerWidthProperty); }
            set { SetValue(MarkerWidthProperty, value); }
        }
    }
}
