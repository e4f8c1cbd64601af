/*
 * TableData row with two flags, isAnswerCorrect and clickedOnTellMeMore, plus camelCase ids for
 * baby profile, user and game.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
	public class PlayedGame: TableData
	{
		[JsonProperty(PropertyName = "isAnswerCorrect")]
		public bool IsAnswerCorrect { get; set; }

		[JsonProperty(PropertyName = "clickedOnTellMeMore")]
		public bool ClickedOnTellMeMore { get; set; }

		[JsonProperty(PropertyName = "babyProfileId")]
		public string BabyProfileId { get; set; }

		/// <summary>
		/// Navigation objects here lack JsonProperty, so Newtonsoft keys them by property name,
		/// such as BabyProfile.
		/// </summary>
		public BabyProfile BabyProfile { get; set; }

		[JsonProperty(PropertyName = "userId")]
		public string UserId { get; set; }

		public User User { get; set; }

		[JsonProperty(PropertyName = "gameId")]
		public string GameId { get; set; }

		public Game Game { get; set; }
	}
}
