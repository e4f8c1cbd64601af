// Stand-in for the Syncfusion.SfChart.XForms axes (ChartAxis, CategoryAxis, NumericalAxis), their
// title and styles: bindable objects holding what the XAML and code set. Nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>How the labels at the axis ends are drawn.</summary>
    public enum EdgeLabelsDrawingMode
    {
        /// <summary>
        /// Only Center and Shift exist here; Syncfusion's enum also has Fit and Hide.
        /// </summary>
        Center,
        Shift
    }

    /// <summary>Where category labels stand against the ticks.</summary>
    public enum LabelPlacement
    {
        OnTicks,
        BetweenTicks
    }

    /// <summary>Base of the chart axes.</summary>
    public abstract class ChartAxis : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(ChartAxisTitle), typeof(ChartAxis), null,
            propertyChanged: (b, o, n) => ChartContext.Pass(b, n as BindableObject));

        public static readonly BindableProperty LabelRotationAngleProperty = BindableProperty.Create(
            nameof(LabelRotationAngle), typeof(double), typeof(ChartAxis), 0d);

        public static readonly BindableProperty EdgeLabelsDrawingModeProperty = BindableProperty.Create(
            nameof(EdgeLabelsDrawingMode), typeof(EdgeLabelsDrawingMode), typeof(ChartAxis), EdgeLabelsDrawingMode.Center);

        public static readonly BindableProperty AxisLineStyleProperty = BindableProperty.Create(
            nameof(AxisLineStyle), typeof(ChartLineStyle), typeof(ChartAxis), null,
            defaultValueCreator: b => new ChartLineStyle());

        public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create(
            nameof(LabelStyle), typeof(ChartAxisLabelStyle), typeof(ChartAxis), null,
            defaultValueCreator: b => new ChartAxisLabelStyle());

        public static readonly BindableProperty OpposedPositionProperty = BindableProperty.Create(
            nameof(OpposedPosition), typeof(bool), typeof(ChartAxis), false);

        public static readonly BindableProperty ShowMajorGridLinesProperty = BindableProperty.Create(
            nameof(ShowMajorGridLines), typeof(bool), typeof(ChartAxis), true);

        public ChartAxisTitle Title
        {
            get { return (ChartAxisTitle)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double LabelRotationAngle
        {
            get { return (double)GetValue(LabelRotationAngleProperty); }
            set { SetValue(LabelRotationAngleProperty, value); }
        }

        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode
        {
            get { return (EdgeLabelsDrawingMode)GetValue(EdgeLabelsDrawingModeProperty); }
            set { SetValue(EdgeLabelsDrawingModeProperty, value); }
        }

        public ChartLineStyle AxisLineStyle
        {
            get { return (ChartLineStyle)GetValue(AxisLineStyleProperty); }
            set { SetValue(AxisLineStyleProperty, value); }
        }

        public ChartAxisLabelStyle LabelStyle
        {
            get { return (ChartAxisLabelStyle)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        public bool OpposedPosition
        {
            get { return (bool)GetValue(OpposedPositionProperty); }
            set { SetValue(OpposedPositionProperty, value); }
        }

        public bool ShowMajorGridLines
        {
            get { return (bool)GetValue(ShowMajorGridLinesProperty); }
            set { SetValue(ShowMajorGridLinesProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.Pass(this, Title);
        }
    }

    /// <summary>An axis of text categories (the days, weeks or months of the graphs).</summary>
    public class CategoryAxis : ChartAxis
    {
        public static readonly BindableProperty LabelPlacementProperty = BindableProperty.Create(
            nameof(LabelPlacement), typeof(LabelPlacement), typeof(CategoryAxis), LabelPlacement.OnTicks);

        public LabelPlacement LabelPlacement
        {
            get { return (LabelPlacement)GetValue(LabelPlacementProperty); }
            set { SetValue(LabelPlacementProperty, value); }
        }
    }

    /// <summary>A numeric axis; range and interval are automatic while unset (null).</summary>
    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty IntervalProperty = BindableProperty.Create(
            nameof(Interval), typeof(double?), typeof(NumericalAxis), null);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(
            nameof(Maximum), typeof(double?), typeof(NumericalAxis), null);

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(
            nameof(Minimum), typeof(double?), typeof(NumericalAxis), null);

        public double? Interval
        {
            get { return (double?)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
    }

    /// <summary>The title of an axis.</summary>
    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(ChartAxisTitle), null);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(ChartAxisTitle), Color.Default);

        public static readonly BindableProperty FontProperty = BindableProperty.Create(
            nameof(Font), typeof(Font), typeof(ChartAxisTitle), default(Font));

        public static readonly BindableProperty MarginProperty = BindableProperty.Create(
            nameof(Margin), typeof(Thickness), typeof(ChartAxisTitle), default(Thickness));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }
    }

    /// <summary>How the axis line is stroked.</summary>
    public class ChartLineStyle : BindableObject
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(
            nameof(StrokeColor), typeof(Color), typeof(ChartLineStyle), Color.Default);

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(
            nameof(StrokeWidth), typeof(double), typeof(ChartLineStyle), 1d);

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public double StrokeWidth
        {
            get { return (double)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }
    }

    /// <summary>How the axis labels are written.</summary>
    public class ChartAxisLabelStyle : BindableObject
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(ChartAxisLabelStyle), Color.Default);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
    }
}
