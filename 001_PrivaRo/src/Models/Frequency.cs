/*
 * Holds only a FrequencyName string; Schedule references it by FrequencyId and Frequency.
 */
namespace PrivaRo.Models
{
	public class Frequency
	{
		public string FrequencyName { get; set; }
	}
}
