using System.Collections.Generic;

namespace ElviRix
{
    /// <summary>
    /// A player as the services read and fill it: the current player (OnlinePlayer3) or another
    /// one (OnlinePlayer2).
    /// </summary>
    [Windows.Foundation.Metadata.Version(589826u)]
    internal interface IPlayer : IAsyncObject
    {
        string ID { get; set; }
        string AccountName { get; set; }
        string Title { get; set; }
        XImage2 Photo { get; set; }
        PresenceStatus OnlineStates { get; set; }
        InternalFollowState FollowState { get; set; }
        IList<ScoreClient> MyScores { get; }
        IList<MyGame2> MyGames { get; }
        IList<IPlayer> MyFirends { get; }
        IList<IPlayer> MyFollowings { get; }
        IList<IPlayer> MyFollowers { get; }
        IList<IPlayer> Strangers { get; }
        PlayerProfile2 Profile { get; set; }
        IList<AchievementItem> RencentAchievements { get; }
        IList<AchievementPager> GameAchievement { get; }
    }

    /// <summary>
    /// A game as the game service reads and fills it: the session's game (OpenXGame) or another
    /// one (MyGame2).
    /// </summary>
    [Windows.Foundation.Metadata.Version(589826u)]
    internal interface IGame : IAsyncObject
    {
        string GameID { get; set; }
        GameProfile Profile { get; set; }
    }
}
