/*
 * TableData row for a user: an ObjectId, a user name and an email under camelCase JSON keys, plus
 * a ContactMe flag whose key stays PascalCase.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
	public class User : TableData
	{
		private string objectId;
		[JsonProperty("objectId")]
		public string ObjectId
		{
			get
			{
				return objectId;
			}
			set
			{
				objectId = value;
			}
		}

		private string userName;
		[JsonProperty("userName")]
		public string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				userName = value;
			}
		}

		private string email;
		[JsonProperty("email")]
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


		/// <summary>
		/// Stays false when the JSON omits ContactMe, since that is the bool default.
		/// </summary>
		private bool contactMe;

		[JsonProperty("ContactMe")]
		public bool ContactMe
		{
			get
			{
				return contactMe;
			}
			set
			{
				contactMe = value;
			}
		}
	}
}
