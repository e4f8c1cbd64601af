/*
 * TableData row with Start and End times plus string ids for a user and a baby profile; Diaper,
 * Feeding, SleepTime and TummyTime derive from it.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;
using System;

namespace PrivaRo.Models
{
    public class Event : TableData
    {
		/// <summary>
		/// Setters store any value, so End may precede Start, and an unset time stays
		/// DateTime.MinValue.
		/// </summary>
		private DateTime start;
		private DateTime end;

		[JsonProperty(PropertyName = "Start")]
		public DateTime Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}

		[JsonProperty(PropertyName = "End")]
		public DateTime End
		{
			get
			{
				return end;
			}
			set
			{
				end = value;
			}
		}

		[JsonProperty(PropertyName = "UserId")]
		public string UserId { get; set; }

		[JsonProperty(PropertyName = "BabyProfileId")]
		public string BabyProfileId { get; set; }
	}
}
