/*
 * Carries one leaderboard entry as plain settable properties with no validation, so any
 * combination of values can be stored.
 */
using System;
using Windows.Foundation.Metadata;

namespace ElviRix
{
	/// <summary>
	/// Activatable Windows Runtime class that holds one score.
	/// </summary>
	[Version(589826u)]
	[Activatable(589826u)]
	internal sealed class ScoreClient : IScoreClass
	{
		public string Account { get; set; }
		public string AnonymousID { get; set; }
		public string Comments { get; set; }
		public string GameId { get; set; }
		public string GameName { get; set; }
		public string LeaderboardId { get; set; }
		public string LeaderboardName { get; set; }
		public string PlayerID { get; set; }
		public string Title { get; set; }
		public int Rank { get; set; }
		public float UserRating { get; set; }
		public bool IsAnonymous { get; set; }
		public ValueKind Type { get; set; }
		/// <summary>
		/// Value is untyped, and Type names its ValueKind, but nothing here keeps the two
		/// consistent when either one is set.
		/// </summary>
		public object Value { get; set; }
		public XImage2 Image { get; set; }
	}
}
