// Stand-in for Syncfusion.XForms.TabView.SfTabView and SfTabItem: a plain Xamarin.Forms view with a
// row of header buttons (one per item, titled by it) above the content of the selected item. Every
// item's content gets the tab view's binding context, shown or not. Nothing is drawn (no renderer).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>The items of a tab view.</summary>
    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    /// <summary>Tabs: a header per item, and the content of the selected one.</summary>
    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfTabView)b).ShowSelected());

        /// <summary>
        /// EnableSwiping is only stored: this stub has no swipe gesture, so only the header buttons
        /// change SelectedIndex, whereas in Syncfusion's SfTabView true lets the user swipe between
        /// tabs.
        /// </summary>
        public static readonly BindableProperty EnableSwipingProperty = BindableProperty.Create(
            nameof(EnableSwiping), typeof(bool), typeof(SfTabView), true);

        /// <summary>
        /// VisibleHeaderCount is never read here, so every header always shares the row; in
        /// Syncfusion's SfTabView it sets how many headers fit in the visible header width.
        /// </summary>
        public static readonly BindableProperty VisibleHeaderCountProperty = BindableProperty.Create(
            nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);

        readonly StackLayout headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly ContentView body = new ContentView();

        public SfTabView()
        {
            Items = new TabItemCollection();
            Items.CollectionChanged += OnItemsChanged;
            Content = new StackLayout { Spacing = 0, Children = { headers, body } };
        }

        public TabItemCollection Items { get; }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public bool EnableSwiping
        {
            get { return (bool)GetValue(EnableSwipingProperty); }
            set { SetValue(EnableSwipingProperty, value); }
        }

        public int VisibleHeaderCount
        {
            get { return (int)GetValue(VisibleHeaderCountProperty); }
            set { SetValue(VisibleHeaderCountProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ShowSelected();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (SfTabItem item in e.OldItems)
                    item.PropertyChanged -= OnItemPropertyChanged;
            if (e.NewItems != null)
                foreach (SfTabItem item in e.NewItems)
                    item.PropertyChanged += OnItemPropertyChanged;
            ShowSelected();
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ShowSelected();
        }

        /// <summary>Remakes the headers and shows the selected item's content.</summary>
        void ShowSelected()
        {
            headers.Children.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                SfTabItem item = Items[i];
                int index = i;
                var header = new Button
                {
                    Text = item.Title,
                    FontSize = item.TitleFontSize,
                    TextColor = index == SelectedIndex ? item.SelectionColor : item.TitleFontColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                header.Clicked += (s, e) => SelectedIndex = index;
                headers.Children.Add(header);
            }

            View selected = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Content : null;
            if (body.Content != selected)
                body.Content = selected;

            // Contents not shown are out of the visual tree, so they are given the context here.
            foreach (SfTabItem item in Items)
                if (item.Content != null && item.Content != selected)
                    SetInheritedBindingContext(item.Content, BindingContext);
        }
    }

    /// <summary>A tab: its header title and looks, and its content.</summary>
    public class SfTabItem : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(SfTabItem), null);

        public static readonly BindableProperty TitleFontColorProperty = BindableProperty.Create(
            nameof(TitleFontColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(
            nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(
            nameof(TitleFontSize), typeof(double), typeof(SfTabItem), 14d);

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(SfTabItem), null);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Color TitleFontColor
        {
            get { return (Color)GetValue(TitleFontColorProperty); }
            set { SetValue(TitleFontColorProperty, value); }
        }

        public Color SelectionColor
        {
            get { return (Color)GetValue(SelectionColorProperty); }
            set { SetValue(SelectionColorProperty, value); }
        }

        public double TitleFontSize
        {
            get { return (double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }

        public View Content
        {
            get { return (View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
    }
}
