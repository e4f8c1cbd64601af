/*
 * Holds only raw image bytes in ImageStream, with no JSON attributes applied.
 */
namespace PrivaRo.Models
{
	public class Photo
	{		public byte[] ImageStream { get; set; }
	}
}
