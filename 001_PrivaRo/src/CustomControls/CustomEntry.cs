/*
 * An Entry that enforces a maximum length and, when IsNumeric is set, an integer range, by putting
 * the previous text back whenever a change breaks a limit. The constructor sets limits that allow
 * any input and attaches the check to TextChanged.
 */
using Xamarin.Forms;

namespace PrivaRo.CustomControls
{
    public class CustomEntry : Entry
    {
        public int MaxLength { get; set; }
        public bool IsNumeric { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public CustomEntry()
        {
            this.IsNumeric = false;
            this.MaxLength = int.MaxValue;

            this.MinValue = int.MinValue;
            this.MaxValue = int.MaxValue;

            this.TextChanged += OnTextChanged;
        }

        public void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;

            // Blank or whitespace-only text is replaced by an empty string, and the other checks
            // are skipped.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entry.Text = string.Empty;
                return;
            }

            if (this.IsNumeric)
            {
                int value;
                if (!int.TryParse(e.NewTextValue, out value))
                {
                    entry.Text = e.OldTextValue;
                    return;
                }
                else
                {
                    // There is no return here, so the length check below still runs; example: with
                    // MaxValue 100, typing 1000 restores the old text.
                    if (value > this.MaxValue || value < this.MinValue)
                    {
                        entry.Text = e.OldTextValue;
                    }
                }
            }

            if (e.NewTextValue.Length > this.MaxLength)
            {
                entry.Text = e.OldTextValue;
            }
        }
    }
}
