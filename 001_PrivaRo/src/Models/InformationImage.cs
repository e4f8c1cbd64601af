/*
 * Plain holder of an Image string, a LocalPath and raw ImageStream bytes.
 */
namespace PrivaRo.Models
{
	public class InformationImage
	{
		public string Image { get; set; }
		public string LocalPath { get; set; }
		public byte[] ImageStream { get; set; }

	}
}
