/*
 * Carries PDF bytes, which Newtonsoft writes as a base64 string under the key pdfStream.
 */
using Newtonsoft.Json;

namespace PrivaRo.Models
{
	public class PrivacyStatement
	{

		[JsonProperty(PropertyName = "pdfStream")]
		public byte[] PDFStream { get; set; }
	}
}
