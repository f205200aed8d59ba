using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElviRix;
using Xunit;

namespace ElviRix.Tests
{
    /// <summary>
    /// Submitting scores and reading leaderboards; each test plays a game of its own.
    /// </summary>
    [Collection("Service")]
    public class LeaderboardTests
    {
        private readonly ServiceFixture m_Fixture;

        public LeaderboardTests(ServiceFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Format N gives the GUID's 32 hex digits without hyphens. A new key per test makes every
        /// board start empty.
        /// </summary>
        private static string NewGame()
        {
            return "key-" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public async Task SubmitAnAnonymousScore()
        {
            OpenXGame session = await ServiceFixture.OpenAsync(NewGame());

            ProcessResult result = await new Leaderboard2(session, "high-score").SubmitScoreAsync(ValueKind.Int, 500);

            Assert.True(result.ReturnValue, result.ErrorMessage);
            ScoreClient score = Assert.IsType<ScoreClient>(result.Tag);
            Assert.Equal("500", score.Value);
            // Rank 1 holds because the new game's board held nothing before this submission.
            Assert.Equal(1, score.Rank);
            // A session without a logged-on player is credited through its AnonymousID.
            Assert.Equal(session.AnonymousID, score.AnonymousID);
        }

        [Fact]
        public async Task SubmitAPlayersScoreWithRatingAndComment()
        {
            string game = NewGame();
            OpenXGame session = await ServiceFixture.LogonAsync("Nia", false, game);
            Leaderboard2 leaderboard = new Leaderboard2(session, "accuracy");
            Assert.True((await leaderboard.SubmitScoreAsync(ValueKind.Float, 0.5f)).ReturnValue);

            // The second, higher submission by the same player is the one echoed back, at rank 1,
            // with its rating and comment. The float 0.75 comes back as the text 0.75.
            ProcessResult result = await leaderboard.SubmitScoreAsync(ValueKind.Float, 0.75f, 4.5f, "steady hands");

            ScoreClient score = Assert.IsType<ScoreClient>(result.Tag);
            Assert.Equal("0.75", score.Value);
            Assert.Equal(1, score.Rank);
            Assert.Equal(4.5f, score.UserRating);
            Assert.Equal("steady hands", score.Comments);
            Assert.Equal(session.CurrentPlayer.ID, score.PlayerID);
            Assert.Equal("Nia", score.Title);
        }

        [Fact]
        public async Task SubmitRefusesAScoreOfAnotherType()
        {
            Leaderboard2 leaderboard = new Leaderboard2(await ServiceFixture.OpenAsync(NewGame()), "best-time");
            // For the DateTime kind a TimeSpan is sent: 90 seconds is 1 minute 30 seconds, so the
            // value reads 00:01:30.
            Assert.Equal("00:01:30", ((ScoreClient)(await leaderboard.SubmitScoreAsync(ValueKind.DateTime, TimeSpan.FromSeconds(90))).Tag).Value);

            // A string offered as an Int value throws. A float offered as an Int on high-score
            // instead comes back as error 10008 in the result.
            await Assert.ThrowsAsync<ArgumentException>(async () => await leaderboard.SubmitScoreAsync(ValueKind.Int, "90"));
            Assert.Equal(10008, (await new Leaderboard2(leaderboard.Session, "high-score").SubmitScoreAsync(ValueKind.Int, 1.5f)).ErrorCode);
        }

        [Fact]
        public async Task HighScoresInTheServicesOrderAndPages()
        {
            string game = NewGame();
            OpenXGame first = await ServiceFixture.LogonAsync("Oda", false, game);
            await new Leaderboard2(first, "high-score").SubmitScoreAsync(ValueKind.Int, 300);
            OpenXGame second = await ServiceFixture.LogonAsync("Pia", false, game);
            await new Leaderboard2(second, "high-score").SubmitScoreAsync(ValueKind.Int, 100);
            OpenXGame session = await ServiceFixture.OpenAsync(game);
            Leaderboard2 leaderboard = new Leaderboard2(session, "high-score");
            // The board now holds 300 by Oda, 100 by Pia and 200 by the anonymous session.
            await leaderboard.SubmitScoreAsync(ValueKind.Int, 200);

            Assert.True((await leaderboard.GetHighScoresAsync()).ReturnValue);
            // With no arguments the scores come highest first, and a score without a player
            // carries the title Anonymous.
            Assert.Equal(new[] { "300", "200", "100" }, leaderboard.Scores.Select(s => s.Value));
            Assert.Equal(new[] { "Oda", "Anonymous", "Pia" }, leaderboard.Scores.Select(s => s.Title));

            Assert.True((await leaderboard.GetHighScoresAsync(RankPeriod.Daily, SortOrder.Asc, 0, 2)).ReturnValue);
            Assert.Equal(new[] { "100", "200" }, leaderboard.Scores.Select(s => s.Value));
            // Ascending order gives 100 then 200, but ranks still count from the highest score:
            // 100 is third of three and 200 is second.
            Assert.Equal(new[] { 3, 2 }, leaderboard.Scores.Select(s => s.Rank));
            // The page of two came back full, so CanNext is true. The next page, from offset 2,
            // holds only the third score, so CanNext turns false.
            Assert.True(leaderboard.CanNext);
            Assert.True((await leaderboard.GetHighScoresAsync(RankPeriod.Weekly, 2, 2)).ReturnValue);
            Assert.Equal("100", Assert.Single(leaderboard.Scores).Value);
            Assert.False(leaderboard.CanNext);
            // Requests keeps each command with its query string in arrival order, so Last finds
            // the weekly call. Weekly is sent as Time_Range=2, and the trailing ampersand shows
            // that more parameters follow Size.
            string sent = m_Fixture.Server.Requests.Last(r => r.StartsWith("Leaderboard.GetHighScores"));
            Assert.Contains("Time_Range=2&Offset=2&Size=2&", sent);
        }

        [Fact]
        public async Task MyFriendsAndPlayersScores()
        {
            string game = NewGame();
            OpenXGame b = await ServiceFixture.LogonAsync("Bo", false, game);
            await new Leaderboard2(b, "high-score").SubmitScoreAsync(ValueKind.Int, 20);
            OpenXGame c = await ServiceFixture.LogonAsync("Cy", false, game);
            await new Leaderboard2(c, "high-score").SubmitScoreAsync(ValueKind.Int, 30);
            OpenXGame a = await ServiceFixture.LogonAsync("Al", false, game);
            Leaderboard2 leaderboard = new Leaderboard2(a, "high-score");
            await leaderboard.SubmitScoreAsync(ValueKind.Int, 10);
            // Al follows Bo one way only; Cy neither follows nor is followed.
            await a.CurrentPlayer.AddFollowAsync(ServiceFixture.Other(b));

            Assert.True((await leaderboard.GetMyScoresAsync()).ReturnValue);
            Assert.Equal("10", Assert.Single(leaderboard.Scores).Value);
            // Only Bo's 20 comes back: neither Al's own score nor Cy's is part of the friends'
            // scores.
            Assert.True((await leaderboard.GetFriendsScoreAsyncs()).ReturnValue);
            Assert.Equal("20", Assert.Single(leaderboard.Scores).Value);
            Assert.True((await leaderboard.GetPlayersScoresByAccountAsync(b.CurrentPlayer.AccountName, c.CurrentPlayer.AccountName)).ReturnValue);
            // Scores come back in the order the account names were given.
            Assert.Equal(new[] { "20", "30" }, leaderboard.Scores.Select(s => s.Value));
            Assert.True((await leaderboard.GetPlayersScoresAsync(c.CurrentPlayer)).ReturnValue);
            Assert.Equal("Cy", Assert.Single(leaderboard.Scores).Title);
        }
    }

    /// <summary>
    /// Awarding an achievement and reading its profile.
    /// </summary>
    [Collection("Service")]
    public class AchievementTests
    {
        [Fact]
        public async Task AwardAnAchievement()
        {
            // An anonymous session on the default game may award an achievement.
            AchievementItem item = new AchievementItem(await ServiceFixture.OpenAsync(), "first-win");

            Assert.True((await item.AwardAsync()).ReturnValue);

            Assert.Equal("first-win", item.ID);
            Assert.Equal("First Win", item.Name);
            // Name and points are filled from the award's reply; the constructor only received the
            // key.
            Assert.Equal(10, item.Point);
            Assert.True(item.IsEarned);
        }

        [Fact]
        public async Task AwardWithAScoreCommentsAndTime()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Ria");
            // DateTime equality compares ticks only, so the Kind the time comes back with does not
            // affect these checks.
            DateTime time = new DateTime(2026, 1, 2, 3, 4, 5);
            AchievementItem item = new AchievementItem(session, "secret-room")
            {
                LeaderboardId = "high-score", Score = "900", Comments = "found it", Time = time, IsOnline = true
            };

            Assert.True((await item.AwardAsync()).ReturnValue);

            Assert.True(item.IsSecret);
            Assert.Equal("900", item.Score);
            Assert.True(item.IsOnline);
            Assert.Equal(time, item.Time);
            // A leaderboard ID the game doesn't have makes the award fail with 10007.
            Assert.Equal(10007, (await new AchievementItem(session, "first-win") { LeaderboardId = "no-such-board", Score = "1" }.AwardAsync()).ErrorCode);
        }

        [Fact]
        public async Task AwardDatesReadTheSameOnADayFirstDevice()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Sol");
            DateTime time = new DateTime(2026, 1, 2, 3, 4, 5);
            // en-GB writes the day first, so 2 January 2026 prints as 02/01/2026, which a
            // month-first reader would take as 1 February. The time must survive the award,
            // profile and list reads under this culture.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            AchievementItem item = new AchievementItem(session, "first-win") { Time = time };

            Assert.True((await item.AwardAsync()).ReturnValue);
            Assert.Equal(time, item.Time);
            // Clearing Time shows that the profile read sets it again from the reply.
            item.Time = null;
            Assert.True((await item.GetProfileAsync()).ReturnValue);
            Assert.Equal(time, item.Time);
            Assert.True((await session.Achievements.GetAchievementsAsync(0, 1)).ReturnValue);
            Assert.Equal(time, session.Achievements.Achievements[0].Time);
        }

        [Fact]
        public async Task AFreshItemsProfile()
        {
            AchievementItem item = new AchievementItem(await ServiceFixture.OpenAsync(), "ten-wins");

            Assert.True((await item.GetProfileAsync()).ReturnValue);

            Assert.Equal("Win ten matches", item.Description);
            Assert.Equal("Win ten matches in a row", item.HowTo);
            Assert.Equal(20, item.Point);
        }

        [Fact]
        public async Task ABlankKeyIsRefused()
        {
            OpenXGame session = await ServiceFixture.OpenAsync();

            // A key of a single space counts as blank, and the constructor throws.
            Assert.Throws<NullReferenceException>(() => new AchievementItem(session, " "));
        }
    }
}
