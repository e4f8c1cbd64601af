using System.Text.RegularExpressions;
using PrivaRo.Infrastructure;
using Xamarin.Forms;

namespace PrivaRo.Behaviors
{
    /// <summary>
    /// Checks an Entry's text against Utils.emailRegex as it is typed: IsValid tells the result,
    /// and the text turns red while it is not an e-mail address. An empty entry counts as valid,
    /// so nothing is red before the user types.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), true);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        private Color validTextColor;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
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
            bool wasValid = IsValid;
            IsValid = string.IsNullOrEmpty(e.NewTextValue)
                || Regex.IsMatch(e.NewTextValue.Trim(), Utils.emailRegex, RegexOptions.IgnoreCase);

            if (wasValid && !IsValid)
            {
                // Remembers the colour the page gave the text, to give it back once valid.
                validTextColor = entry.TextColor;
                entry.TextColor = Color.Red;
            }
            else if (!wasValid && IsValid)
            {
                entry.TextColor = validTextColor;
            }
        }
    }
}
