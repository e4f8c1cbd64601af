/*
 * Serializable payload of one Mail string and a list of Milestone records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PrivaRo.Models
{
	public class ShareMilestoneDTO
	{
		[JsonProperty(PropertyName = "Mail")]
		public string Mail { get; set; }
		[JsonProperty(PropertyName = "Milestones")]
		public List<Milestone> Milestones { get; set; }
	}
}
