/*
 * GraphDTO with an added integer Minutes field serialized as Minutes.
 */
using Newtonsoft.Json;

namespace PrivaRo.Models.GraphsModels
{
	public class SleepTummyGraphDTO:GraphDTO
	{
		[JsonProperty(PropertyName = "Minutes")]
		public int Minutes { get; set; }
	}
}
