/*
 * TableData row with a question, an image as both string and raw bytes, further text fields and an
 * IsCorrect flag.
 */
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
	public class Game: TableData
	{
		public string Question { get; set; }
		public string Image { get; set; }
		public string TellMeMore { get; set; }
		public string Source { get; set; }
		public bool IsCorrect { get; set; }
		public string Explanation { get; set; }
		public byte[] ImageStream { get; set; }
	}
}
