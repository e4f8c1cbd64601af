/*
 * A named From–To time span with a Xamarin.Forms Color and an all-day flag; unlike GraphItemDTO it
 * is not TableData.
 */
using System;
using Xamarin.Forms;

namespace PrivaRo.Models
{
    public class GraphItem
    {
        public string EventName { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        public Color color { get; set; }

        public bool IsAllDay { get; set; }
    }
}
