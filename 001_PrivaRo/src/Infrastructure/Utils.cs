/*
 * Holds app-wide static state shared between screens, such as tips, profiles, lookup lists and
 * share data, along with helpers that use it. GetTip picks a tip that differs from the previous
 * one. LoadReminders turns schedules due within the next quarter hour into messages, falls back to
 * fixed hints, and sets ShowingAlert to match. The remaining helpers format schedule times, show a
 * no-connection alert, map event names, give a day's bounds and download a file stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Settings;
using PrivaRo.Models;
using Xamarin.Forms;

namespace PrivaRo.Infrastructure
{
    public static class Utils
    {
        /// <summary>
        /// int.MinValue never equals a list index, so the first call to GetTip accepts any tip.
        /// </summary>
        private static int LastTip = int.MinValue;
        public static int LastReminder = int.MinValue;
        public static Game GameObject = null;
        public static bool ShowingAlert = false;
        public static string GraphType = "";
        public static string TipOfDay = string.Empty;
        public static InformationImage InformationImageObject = null;
        public static PrivacyStatement PrivacyStatement = null;

        public static List<BabyProfile> BabyProfiles { get; set; }
        public static Task LoadingTips { get; set; }

        /// <summary>
        /// Matching ignores case. The local part is either quoted or starts and ends with a letter
        /// or digit with no two dots in a row, and the domain is either a bracketed IPv4 address or
        /// labels ending in a 2 to 24 character label.
        /// </summary>
        public static string emailRegex = @"(?i)^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
               @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        public static List<Ethnicity> Ethnicities;
        public static List<MilestonesTitleType> MilestonesTitles;
        public static List<RelationshipType> RelationshipTypes;
        public static List<Tip> ListOfTips;
        public static ShareType shareType;
        public static ShareMilestoneDTO shareMilestone;

        public static string GetTip()
        {
            Random rnd = new Random();
            int[] myRandomNo = new int[0];
            // Draws again until the index differs from the last tip shown, so the same tip never
            // appears twice in a row, unless there is only one tip.
            do
            {
                // Shuffles every index by a random key and takes the first; ListOfTips must hold
                // at least one tip, or the array is empty and myRandomNo[0] throws.
                myRandomNo = (from t in Enumerable.Range(0, ListOfTips.Count).OrderBy(t => rnd.Next()).Take(1) select t).ToArray<int>();
            } while (ListOfTips.Count > 1 && LastTip == myRandomNo[0]);
            LastTip = myRandomNo[0];
            return ListOfTips[myRandomNo[0]].TipDescription;
        }

        public static Dictionary<string, string> LoadReminders(List<Schedule> collection)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            if (collection.Count > 0)
            {
                foreach (Schedule item in collection)
                {
                    string msg = "";
                    int diff;
                    // Gives the minutes until the event, with Convert.ToInt32 rounding ties to
                    // even: an event at 10:20:00 seen at 10:07:30 is 12.5 minutes away and yields
                    // 12. ToLocalTime treats any time whose Kind is not Local as UTC.
                    diff = Convert.ToInt32((item.OriginDate.ToLocalTime()).Subtract(DateTime.Now).TotalMinutes);
                    // Only events 1 to 15 minutes ahead get a message; past events and ones
                    // starting now are skipped.
                    if (diff > 0 && diff <= 15)
                        msg = GetMsgFromEventType(item, diff);
                    // Unknown event types give an empty message and are dropped, and a repeated Id
                    // keeps its first message.
                    if (!string.IsNullOrEmpty(msg) && !items.ContainsKey(item.Id))
                        items.Add(item.Id, msg);
                }
            }
            // With no due reminders, three hint lines are returned under keys "0" to "2" and
            // ShowingAlert is cleared.
            if (items.Count == 0)
            {
                ShowingAlert = false;
                items.Add("0", "Currently you have no reminders.");
                items.Add("1", "Select an activity, click \"Add\", and schedule events to receive reminders.");
                items.Add("2", "Did you know you can click on the lightbulb for the tip of the day?");
            }
            else
                ShowingAlert = true;
            return items;
        }

        /// <summary>
        /// Only EventTypeId values "1" to "4" have a message; any other id returns an empty string.
        /// </summary>
        private static string GetMsgFromEventType(Schedule item, int minutes)
        {
            string msg = "";
            if (item.EventTypeId == "1")
                msg = "Your baby is scheduled to sleep in " + minutes + " minutes.";
            else if (item.EventTypeId == "2")
                msg = "Don't forget tummy time is in " + minutes + " minutes!";
            else if (item.EventTypeId == "3")
                msg = "Your baby should eat in " + minutes + " minutes.";
            else if (item.EventTypeId == "4")
                msg = "Your baby is scheduled for a bath in " + minutes + " minutes.";
            return msg;
        }

        /// <summary>
        /// Formats the local start time by FrequencyId: "1" gives "07:05", "2" gives "Monday -
        /// 07:05", "3" gives "Day 14 - 07:05", "4" gives the full date and time in the current
        /// culture, and any other id gives an empty string.
        /// </summary>
        public static string GetFrequency(Schedule item)
        {
            string msg = "";
            DateTime localDateTime = item.OriginDate.ToLocalTime();
            if (item.FrequencyId == "1")
                msg = localDateTime.TimeOfDay.Hours.ToString("00") + ":" + localDateTime.TimeOfDay.Minutes.ToString("00");
            else if (item.FrequencyId == "2")
                msg = localDateTime.DayOfWeek + " - " + localDateTime.TimeOfDay.Hours.ToString("00") + ":" + localDateTime.TimeOfDay.Minutes.ToString("00");
            else if (item.FrequencyId == "3")
                msg = "Day " + localDateTime.Day + " - " + localDateTime.TimeOfDay.Hours.ToString("00") + ":" + localDateTime.TimeOfDay.Minutes.ToString("00");
            else if (item.FrequencyId == "4")
                msg = localDateTime.ToString();
            return msg;
        }

        /// <summary>
        /// async void, so callers cannot await the alert or observe its exceptions; the alert
        /// appears only when the device reports no connection.
        /// </summary>
        public async static void CheckCurrentConnectivity()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert("Could Not Connect", "Please check your internet connection and try again.", "OK");
            }
        }

        /// <summary>
        /// Same check and alert as CheckCurrentConnectivity.
        /// </summary>
        public async static void CheckCurrentConnectivityInside()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert("Could Not Connect", "Please check your internet connection and try again.", "OK");
            }
        }

        /// <summary>
        /// Matching is case-sensitive; "feeding" is treated as nursing, and any unmatched name,
        /// null included, falls back to bottle.
        /// </summary>
        public static EventTypeEnum GetEventTypeEnum(string eventName)
        {
            switch (eventName)
            {
                case "sleeptime":
                    return EventTypeEnum.sleeptime;
                case "tummytime":
                    return EventTypeEnum.tummytime;
                case "solid":
                    return EventTypeEnum.solid;
                case "nursing":
                    return EventTypeEnum.nursing;
                case "bottle":
                    return EventTypeEnum.bottle;
                case "diaper":
                    return EventTypeEnum.diaper;
                case "bath":
                    return EventTypeEnum.bath;
                case "feeding":
                    return EventTypeEnum.nursing;
                default:
                    return EventTypeEnum.bottle;
            }
        }

        /// <summary>
        /// Drops the time of day, and the result's Kind is Unspecified whatever the input's Kind.
        /// </summary>
        public static DateTime GetDateZeroTime(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }

        /// <summary>
        /// Returns the last whole second of the day with zero milliseconds, so 23:59:59.500 on the
        /// same date compares later than this value.
        /// </summary>
        public static DateTime GetDateEndTime(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }

        /// <summary>
        /// A 302 is followed once by hand through its Location header, which must be absolute for
        /// AbsoluteUri; any other status, errors included, returns its body stream unchanged.
        /// </summary>
        public async static Task<System.IO.Stream> DownloadPdfStream(string URL)
        {
            using var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(URL);
            if ((int)response.StatusCode == 302)
            {
                var newUrl = response.Headers.Location.AbsoluteUri;
                var responseNew = await httpClient.GetAsync(newUrl);
                return await responseNew.Content.ReadAsStreamAsync();
            }
            else
            {
                return await response.Content.ReadAsStreamAsync();
            }
        }
    }
}
