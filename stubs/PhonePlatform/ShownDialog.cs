// Stand-in for the platform's alert dialogs: what one alert or action sheet showed and what was tapped.
using System.Collections.Generic;

namespace Phone
{
    /// <summary>
    /// One alert or action sheet the app showed, and the button the user stand-in tapped.
    /// </summary>
    public sealed class ShownDialog
    {
        /// <summary>"alert" or "action sheet".</summary>
        public string Kind { get; internal set; }

        /// <summary>The type name of the page that showed it.</summary>
        public string PageName { get; internal set; }

        public string Title { get; internal set; }

        public string Message { get; internal set; }

        /// <summary>The accept button of an alert (null for a one-button alert).</summary>
        public string Accept { get; internal set; }

        public string Cancel { get; internal set; }

        /// <summary>The destruction button of an action sheet.</summary>
        public string Destruction { get; internal set; }

        /// <summary>The buttons of an action sheet.</summary>
        public IReadOnlyList<string> Buttons { get; internal set; }

        /// <summary>The button tapped.</summary>
        public string Answer { get; internal set; }

        public override string ToString()
        {
            return Kind == "alert"
                ? $"[alert] {Title}: {Message} [{(Accept == null ? "" : Accept + " / ")}{Cancel}] -> {Answer}"
                : $"[action sheet] {Title}: [{string.Join(" / ", Buttons)}{(Destruction == null ? "" : " / " + Destruction)}{(Cancel == null ? "" : " / " + Cancel)}] -> {Answer}";
        }
    }
}
