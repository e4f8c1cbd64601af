/*
 * TableData row joining a user to a baby profile under a relationship type, with each link held as
 * an id string plus an object.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
	public class Relationship : TableData
	{

		[JsonProperty(PropertyName = "UserId")]
		public string UserId { get; set; }

		public User User { get; set; }


		[JsonProperty(PropertyName = "BabyProfileId")]
		public string BabyProfileId { get; set; }

		public BabyProfile BabyProfile { get; set; }


		/// <summary>
		/// This key is camelCase, while UserId and BabyProfileId keep PascalCase.
		/// </summary>
		[JsonProperty(PropertyName = "relationshipTypeId")]
		public string RelationshipTypeId { get; set; }

		[JsonProperty(PropertyName = "relationshipType")]
		public RelationshipType RelationshipType { get; set; }
	}
}
