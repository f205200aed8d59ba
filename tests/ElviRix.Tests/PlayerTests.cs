/*
 * Tests a player's data and follow relations, with players logged on by name into the default
 * game. Scores and awards are made first so the profile, score, game and achievement reads have
 * something to return. ServiceFixture.Other gives an OnlinePlayer2 for a session's player, so the
 * same data is also read as seen from outside. The fixture's request log shows when a call is
 * refused before anything is sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElviRix;
using Xunit;

namespace ElviRix.Tests
{
    /// <summary>
    /// A player's data, friends and follows, against the stand-in.
    /// </summary>
    [Collection("Service")]
    public class PlayerTests
    {
        private readonly ServiceFixture m_Fixture;

        public PlayerTests(ServiceFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public async Task TheCurrentPlayersData()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Dana");
            OnlinePlayer3 player = session.CurrentPlayer;
            Assert.True((await new Leaderboard2(session, "high-score").SubmitScoreAsync(ValueKind.Int, 77)).ReturnValue);
            // The one score and one award made here are what the later reads count: MyAchievements
            // is 1, with one score, one game and one recent achievement.
            Assert.True((await new AchievementItem(session, "first-win").AwardAsync()).ReturnValue);

            Assert.True((await player.GetProfileAsync()).ReturnValue);
            Assert.Equal(player.ID, player.Profile.ID);
            Assert.Equal("Dana", player.Profile.Title);
            Assert.Equal(1, player.Profile.MyAchievements);
            Assert.Equal(PresenceStatus.Online, player.OnlineStates);
            Assert.True((await player.GetMyScoresAsync()).ReturnValue);
            ScoreClient score = Assert.Single(player.MyScores);
            Assert.Equal("77", score.Value);
            Assert.Equal("high-score", score.LeaderboardId);
            Assert.True((await player.GetMyGamesAsync()).ReturnValue);
            Assert.Equal(session.GameID, Assert.Single(player.MyGames).GameID);
            Assert.True((await player.GetMyAchievementsAsync()).ReturnValue);
            Assert.Equal("first-win", Assert.Single(player.RencentAchievements).ID);
            AchievementPager pager = Assert.Single(player.GameAchievement);
            Assert.Equal(session.GameID, pager.GameID);
            Assert.Equal(1, pager.AwardCount);
            // The game's entry reports one of its three achievements as earned.
            Assert.Equal(3, pager.TotalCount);
        }

        [Fact]
        public async Task AnotherPlayersData()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Eve");
            Assert.True((await new Leaderboard2(session, "high-score").SubmitScoreAsync(ValueKind.Int, 88)).ReturnValue);
            OnlinePlayer2 other = ServiceFixture.Other(session);

            Assert.True((await other.GetProfileAsync()).ReturnValue);
            Assert.Equal("Eve", other.Profile.Title);
            Assert.True((await other.GetMyScoresAsync()).ReturnValue);
            Assert.Equal("88", Assert.Single(other.MyScores).Value);
            Assert.True((await other.GetMyGamesAsync()).ReturnValue);
            Assert.Single(other.MyGames);
            Assert.True((await other.GetMyAchievementsAsync()).ReturnValue);
            // Eve awarded nothing, so the recent list is empty, yet her one game still gives a
            // single per-game entry.
            Assert.Empty(other.RencentAchievements);
            Assert.Single(other.GameAchievement);
        }

        [Fact]
        public async Task AReplyForAnotherPlayerIsRefused()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Fay");
            // This ID differs from the logged-on player's only in letter case, and the call is
            // expected to end with 5381 rather than return that player's achievements.
            OnlinePlayer2 other = new OnlinePlayer2(session.CurrentPlayer.ID.ToLowerInvariant(), session.CurrentPlayer.AccountName);

            Assert.Equal(5381, (await other.GetMyAchievementsAsync()).ErrorCode);
        }

        [Fact]
        public async Task AServerErrorDoesNotSpoilLaterResults()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Gil");

            Assert.Equal(10006, (await new OnlinePlayer2("P-none", "nobody").GetProfileAsync()).ErrorCode);
            // The error for an unknown player must not carry over: the next call succeeds.
            Assert.True((await session.CurrentPlayer.GetProfileAsync()).ReturnValue);

            AnnouncementClient closed = new AnnouncementClient(session);
            Assert.True((await session.CloseAsync()).ReturnValue);
            // This client was made before the session closed, so its later call gives 10012, while
            // a client on a new session works.
            Assert.Equal(10012, (await closed.GetListAsync()).ErrorCode);
            Assert.True((await new AnnouncementClient(await ServiceFixture.OpenAsync()).GetListAsync()).ReturnValue);
        }

        [Fact]
        public async Task FriendsComeFromTheFollowStates()
        {
            OpenXGame a = await ServiceFixture.LogonAsync("A");
            OpenXGame b = await ServiceFixture.LogonAsync("B");
            OpenXGame c = await ServiceFixture.LogonAsync("C");
            OpenXGame d = await ServiceFixture.LogonAsync("D");
            OpenXGame e = await ServiceFixture.LogonAsync("E");
            await a.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(b));
            await b.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(a));
            await c.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(a));
            // A and B follow each other, C follows A, and A follows D, so A has one friend, one
            // follower and one following.
            await a.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(d));
            OnlinePlayer3 player = a.CurrentPlayer;

            Assert.True((await player.GetMyFriendsAsync()).ReturnValue);
            Assert.Equal(b.CurrentPlayer.ID, Assert.Single(player.MyFirends).ID);
            Assert.Equal(c.CurrentPlayer.ID, Assert.Single(player.MyFollowers).ID);
            Assert.Equal(d.CurrentPlayer.ID, Assert.Single(player.MyFollowings).ID);

            await e.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(a));
            await a.CurrentPlayer.RemoveFollowAsync(ServiceFixture.Other(d));
            Assert.True((await player.GetMyFriendsAsync(InternalFollowState.FollowMe)).ReturnValue);
            // Followers now come in the order C, E. MyFollowings still holds D after the unfollow,
            // so the call filtered to FollowMe left the followings list as it was.
            Assert.Equal(new[] { c.CurrentPlayer.ID, e.CurrentPlayer.ID }, player.MyFollowers.Select(f => f.ID));
            Assert.Equal(d.CurrentPlayer.ID, Assert.Single(player.MyFollowings).ID);
        }

        [Fact]
        public async Task FollowsGiveTheServicesFollowState()
        {
            OpenXGame b = await ServiceFixture.LogonAsync("Hal");
            OpenXGame a = await ServiceFixture.LogonAsync("Ida");
            OnlinePlayer2 hal = ServiceFixture.Other(b);

            ProcessResult added = await a.CurrentPlayer.AddFollowAsync(hal);
            Assert.True(added.ReturnValue);
            // The result's Tag is the very OnlinePlayer2 that was passed in, with its FollowState
            // set from the reply.
            Assert.Same(hal, added.Tag);
            Assert.Equal(InternalFollowState.FollowPlayer, hal.FollowState);

            await b.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(a));
            Assert.True((await a.CurrentPlayer.ShowFollowAsync(hal)).ReturnValue);
            // After Hal follows back, ShowFollowAsync reads the state as Friends.
            Assert.Equal(InternalFollowState.Friends, hal.FollowState);

            Assert.True((await a.CurrentPlayer.RemoveFollowAsync(hal)).ReturnValue);
            // Once Ida stops following, only Hal's follow of her remains, so the state is
            // FollowMe.
            Assert.Equal(InternalFollowState.FollowMe, hal.FollowState);
        }

        [Fact]
        public async Task AnAnonymousPlayerCannotFollow()
        {
            OpenXGame b = await ServiceFixture.LogonAsync("Jo");
            OpenXGame session = await ServiceFixture.OpenAsync();
            int sent = m_Fixture.Server.Requests.Count;

            Assert.Equal(5636, (await session.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(b))).ErrorCode);
            Assert.Equal(sent, m_Fixture.Server.Requests.Count);
        }
    }
}
