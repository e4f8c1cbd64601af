/*
 * TableData row pairing a Type string with a Title string, both serialized under those names.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;
using System;

namespace PrivaRo.Models
{
	public class MilestonesTitleType: TableData
	{
		[JsonProperty(PropertyName = "Type")]
		public string Type { get; set; }
		[JsonProperty(PropertyName = "Title")]
		public string Title { get; set; }
	}
}
