// Stand-in for Syncfusion.ListView.XForms.SfListView: a plain Xamarin.Forms view that makes one
// view from ItemTemplate for each item of ItemsSource (the item as its binding context), in a
// vertical or horizontal stack, and remakes them when the source or its contents change.
// Nothing is drawn (no renderer).
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>How items can be selected.</summary>
    public enum SelectionMode
    {
        Single,
        SingleDeselect
    }

    /// <summary>The direction the items are laid out in.</summary>
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>A list of items, each shown through ItemTemplate.</summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnLayoutChanged);

        /// <summary>
        /// SelectionMode is only stored here, so no item is ever selected, whereas Syncfusion's
        /// SfListView selects an item when it is tapped.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(
            nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(
            nameof(Orientation), typeof(Orientation), typeof(SfListView), Orientation.Vertical, propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(
            nameof(ItemSize), typeof(double), typeof(SfListView), -1d, propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(
            nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness), propertyChanged: OnLayoutChanged);

        /// <summary>
        /// AllowSwiping is only stored and no swipe gesture is handled, unlike Syncfusion's
        /// SfListView, where true lets items be swiped to show their swipe templates.
        /// </summary>
        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(
            nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);

        readonly StackLayout items = new StackLayout { Spacing = 0 };

        public SfListView()
        {
            Content = items;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>Height of each item (width when horizontal); unset when not positive.</summary>
        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        /// <summary>Space around each item.</summary>
        public Thickness ItemSpacing
        {
            get { return (Thickness)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        public bool AllowSwiping
        {
            get { return (bool)GetValue(AllowSwipingProperty); }
            set { SetValue(AllowSwipingProperty, value); }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= list.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += list.OnCollectionChanged;
            list.MakeItems();
        }

        static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfListView)bindable).MakeItems();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MakeItems();
        }

        void MakeItems()
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            items.Orientation = horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            items.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (object item in ItemsSource)
            {
                object content = ItemTemplate.CreateContent();
                var holder = new ContentView
                {
                    Content = content as View ?? (content as ViewCell)?.View,
                    Padding = ItemSpacing,
                    BindingContext = item
                };
                if (ItemSize > 0)
                {
                    if (horizontal)
                        holder.WidthRequest = ItemSize;
                    else
                        holder.HeightRequest = ItemSize;
                }
                items.Children.Add(holder);
            }
        }
    }
}
