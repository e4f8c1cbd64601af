using Xamarin.Forms;

namespace PrivaRo.Behaviors
{
    /// <summary>
    /// Keeps an Entry's text at most MaxLength characters: a change that makes it longer is cut
    /// back to the first MaxLength characters.
    /// </summary>
    public class MaxLengthValidator : Behavior<Entry>
    {
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(MaxLengthValidator), 0);

        /// <summary>
        /// The most characters the Entry keeps; 0 or less leaves the text alone.
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (MaxLength > 0 && e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
            {
                // Setting Text raises TextChanged again, now with a short enough value.
                entry.Text = e.NewTextValue.Substring(0, MaxLength);
            }
        }
    }
}
