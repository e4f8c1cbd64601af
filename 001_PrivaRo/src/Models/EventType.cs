/*
 * Plain holder for an event type's Name, not a TableData row.
 */
namespace PrivaRo.Models
{
	public class EventType
	{
		public string Name { get; set; }
	}
}
