/*
 * A TableData row whose single EthnicityName value lives in a private backing field and is
 * serialized as EthnicityName.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
	public class Ethnicity : TableData
	{
		private string _ethnicity;

		[JsonProperty(PropertyName = "EthnicityName")]
		public string EthnicityName
		{
			get
			{
				return _ethnicity;
			}
			set
			{
				_ethnicity = value;
			}
		}
	}
}
