/*
 * TableData row with a FunctionalityName and one RelationshipType; neither has a JsonProperty
 * attribute, so Newtonsoft uses the property names as keys.
 */
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class Functionality : TableData
    {
        private string _functionalityName;

        public string FunctionalityName
        {
            get
            {
                return _functionalityName;
            }
            set
            {
                _functionalityName = value;
            }
        }

		public RelationshipType RelationshipTypes { get; set; }
    }
}
