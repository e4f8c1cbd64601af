/*
 * TableData row with a single TipDescription text serialized under that name.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class Tip : TableData
    {
		[JsonProperty(PropertyName = "TipDescription")]
		public string TipDescription {get; set;}
	}
}
