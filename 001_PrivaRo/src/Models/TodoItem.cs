using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace PrivaRo.Models
{

	/// <summary>
	/// Sample Azure Mobile table item; Name is serialized as "text" and Done as "complete".
	/// </summary>
	public class TodoItem
	{
		private string id;

		[JsonProperty(PropertyName = "id")]
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		private string name;

		/// <summary>
		/// JSON name differs from the property name; keep "text" to match the table column.
		/// </summary>
		[JsonProperty(PropertyName = "text")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		private string test;

		[JsonProperty(PropertyName = "test")]
		public string Test
		{
			get
			{
				return test;
			}
			set
			{
				test = value;
			}
		}

		private bool done;

		[JsonProperty(PropertyName = "complete")]
		public bool Done
		{
			get
			{
				return done;
			}
			set
			{
				done = value;
			}
		}

		/// <summary>
		/// This property maps to the application specific version column for the Azure Mobile sync feature (versioning).
		/// </summary>
		[Version]
		public string Version { get; set; }
	}
}
