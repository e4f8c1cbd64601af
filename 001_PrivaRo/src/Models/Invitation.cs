/*
 * TableData row linking a code and an email to a user id and a baby profile id, with an IsActive
 * flag and a relationship type given both as an id and as an object. Unlike most models here, its
 * JSON keys are camelCase, such as code and isActive, so serialized output uses those names.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class Invitation : TableData
    {
        /// <summary>
        /// Backing fields keep values exactly as set; the setters do no validation or trimming, so
        /// null or empty strings pass through.
        /// </summary>
        private string code;
        private string email;
        private string userId;
        private string babyProfileId;
        private bool isActive;

        [JsonProperty(PropertyName = "code")]
        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }

        [JsonProperty(PropertyName = "email")]
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        [JsonProperty(PropertyName = "babyProfileId")]
        public string BabyProfileId
        {
            get
            {
                return babyProfileId;
            }
            set
            {
                babyProfileId = value;
            }
        }

        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

		/// <summary>
		/// The relationship type appears both as an id string and as a nested object, and nothing
		/// here keeps the two in step.
		/// </summary>
		[JsonProperty(PropertyName = "relationshipTypeId")]
		public string RelationshipTypeId { get; set; }

		[JsonProperty(PropertyName = "relationshipType")]
		public RelationshipType RelationshipType { get; set; }
    }
}
