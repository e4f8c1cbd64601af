/*
 * A TableData row storing four strings about an error, with no JSON renaming attributes.
 */
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
	public class Error : TableData
	{
		public string Source { get; set; }
		public string Message { get; set; }
		public string RequestUri { get; set; }
		public string StackTrace { get; set; }
	}
}
