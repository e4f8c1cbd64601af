/*
 * Serializable graph record with a Date and an End, string keys at day, week and month level, an
 * integer Amount and a list of TypeOfDTO entries. SleepTummyGraphDTO extends it with Minutes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PrivaRo.Models.GraphsModels
{
    public class GraphDTO
    {
		[JsonProperty(PropertyName = "Date")]
		public DateTime Date { get; set; }

		[JsonProperty(PropertyName = "End")]
		public DateTime End { get; set; }

		[JsonProperty(PropertyName = "KeyDay")]
		public string KeyDay { get; set; }

		[JsonProperty(PropertyName = "KeyWeek")]
		public string KeyWeek { get; set; }

		[JsonProperty(PropertyName = "KeyMonth")]
		public string KeyMonth { get; set; }

		[JsonProperty(PropertyName = "Amount")]
		public int Amount { get; set; }

		[JsonProperty(PropertyName = "TypeofDTO")]
		public List<TypeOfDTO> TypeofDTO { get; set; }
	}
}
