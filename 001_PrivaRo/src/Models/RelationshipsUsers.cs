/*
 * Plain grouping of a Relationship, a RelationshipTypeString and a User.
 */
namespace PrivaRo.Models
{
	public class RelationshipsUsers
	{
		public Relationship Relationship { get; set; }
		public string RelationshipTypeString { get; set; }
		public User User { get; set; }
	}
}
