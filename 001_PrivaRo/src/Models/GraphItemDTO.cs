/*
 * Serializable TableData counterpart of GraphItem carrying only EventName, From and To; color and
 * the all-day flag are not part of it.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;
using System;

namespace PrivaRo.Models
{
	public class GraphItemDTO: TableData
	{
		[JsonProperty(PropertyName = "EventName")]
		public string EventName { get; set; }

		[JsonProperty(PropertyName = "From")]
		public DateTime From { get; set; }

		[JsonProperty(PropertyName = "To")]
		public DateTime To { get; set; }
	}
}
