/*
 * Serializable payload pairing an Email string and raw Stream bytes with a UserName and a
 * BabyProfileName; Newtonsoft writes the bytes as a base64 string.
 */
using Newtonsoft.Json;

namespace PrivaRo.Models.GraphsModels
{
    public class ShareGraph
    {
		[JsonProperty(PropertyName = "Email")]
		public string Email { get; set; }

		[JsonProperty(PropertyName = "Stream")]
		public byte[] Stream { get; set; }

		[JsonProperty(PropertyName = "UserName")]
		public string UserName { get; set; }

		[JsonProperty(PropertyName = "BabyProfileName")]
		public string BabyProfileName { get; set; }
	}
}
