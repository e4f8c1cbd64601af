/*
 * TableData row naming a relationship type, with an IsAdmin flag and a collection of Functionality
 * entries.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;
using System.Collections.Generic;

namespace PrivaRo.Models
{
    public class RelationshipType : TableData
    {
        private string _relationshipType;

        [JsonProperty(PropertyName = "RelationshipName")]
        public string RelationshipName
        {
            get
            {
                return _relationshipType;
            }
            set
            {
                _relationshipType = value;
            }
        }

        /// <summary>
        /// As a public field it is serialized by Newtonsoft as its own _isAdmin key alongside
        /// IsAdmin, and it holds the same value.
        /// </summary>
        public bool _isAdmin;

        [JsonProperty(PropertyName = "IsAdmin")]
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }


        /// <summary>
        /// Virtual collection without JsonProperty, keyed as Functionalities; it stays null until
        /// assigned.
        /// </summary>
        public virtual ICollection<Functionality> Functionalities { get; set; }
    }
}
