using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ElviRix;
using ElviRix.Service;
using Xunit;

namespace ElviRix.Tests
{
    /// <summary>
    /// Online players, games, a game's achievements, announcements, time and version.
    /// </summary>
    [Collection("Service")]
    public class GameTests
    {
        [Fact]
        public async Task OnlinePlayersOfTheGame()
        {
            // Both players log on under the same game key, so the online list is expected to hold
            // exactly these two IDs. Sorting both sides keeps the check independent of the order
            // the list comes in.
            OpenXGame other = await ServiceFixture.LogonAsync("Kim", false, "online-key");
            OpenXGame session = await ServiceFixture.LogonAsync("Lee", false, "online-key");

            Assert.True((await session.GetOnlinePlayersAsync()).ReturnValue);

            Assert.Equal(new[] { other.CurrentPlayer.ID, session.CurrentPlayer.ID }.OrderBy(id => id),
                session.OnlinePlayers.Select(p => p.ID).OrderBy(id => id));
        }

        [Fact]
        public async Task GameProfiles()
        {
            OpenXGame session = await ServiceFixture.OpenAsync();
            MyGame2 game = new MyGame2("space-race");

            Assert.True((await session.GetProfileAsync()).ReturnValue);
            Assert.Equal(session.GameID, session.Profile.ID);
            Assert.True((await game.GetProfileAsync()).ReturnValue);
            Assert.Equal("Space Race", game.Profile.Name);
            // Price is a float, so the value in the reply must parse to exactly 1.99f.
            Assert.Equal(1.99f, game.Profile.Price);
            Assert.Equal("contact@orbitworks.example", game.Profile.Email);
        }

        [Fact]
        public async Task GameSearchFillsAPage()
        {
            GameSearch2 search = new GameSearch2(await ServiceFixture.OpenAsync());

            // The last two arguments are the offset and the page size. Starting at the second
            // match with room for one, a single game comes back and CanNext is true.
            Assert.True((await search.GetGameListAsync(GameScope.All, "puzzle", "Name", "family", PublishStatus2.Published, 1, 1)).ReturnValue);
            Assert.Equal("word-grid", Assert.Single(search.GameList).GameID);
            Assert.True(search.CanNext);

            // Here the page has room for five but only one game matches, so CanNext is false.
            Assert.True((await search.GetGameListAsync(GameScope.Game, "puzzle", "Name", "family", PublishStatus2.Published, 0, 5)).ReturnValue);
            Assert.Equal("Block Drop", Assert.Single(search.GameList).Name);
            Assert.False(search.CanNext);

            Assert.True((await search.GetGameCategoriesAsync()).ReturnValue);
            // GameCategories is read from the type, not from the instance the call was made on.
            Assert.Equal(new[] { "action", "puzzle", "sports" }, GameSearch2.GameCategories.Select(c => c.ID));
            Assert.Equal("Puzzle", GameSearch2.GameCategories[1].Name);
        }

        [Fact]
        public async Task GameSearchRefusesANegativeOffsetAndASessionWithoutID()
        {
            GameSearch2 search = new GameSearch2(await ServiceFixture.OpenAsync());
            await Assert.ThrowsAsync<ArgumentException>(async () =>
                await search.GetGameListAsync(GameScope.All, "", "", "", PublishStatus2.Published, -1, 30));

            // A session straight from CreateSession has no ID, and this search reports 4103 in its
            // result instead of throwing.
            GameSearch2 closed = new GameSearch2(XLiveGameManager2.CreateSession("key"));
            Assert.Equal(4103, (await closed.GetGameListAsync()).ErrorCode);
        }

        [Fact]
        public async Task AGamesAchievementsCarryTheOwnersEarnedFlags()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Max", false, "pager-key");
            Assert.True((await new AchievementItem(session, "ten-wins").AwardAsync()).ReturnValue);

            // Offset 1 with size 2 skips the first achievement. The award made just before shows
            // as IsEarned on ten-wins only.
            Assert.True((await session.Achievements.GetAchievementsAsync(1, 2)).ReturnValue);

            Assert.Equal(new[] { "ten-wins", "secret-room" }, session.Achievements.Achievements.Select(a => a.ID));
            Assert.Equal(new[] { true, false }, session.Achievements.Achievements.Select(a => a.IsEarned));
            Assert.True(session.Achievements.Achievements[1].IsSecret);
            Assert.True(session.Achievements.CanNext);
        }

        [Fact]
        public async Task Announcements()
        {
            AnnouncementClient client = new AnnouncementClient(await ServiceFixture.OpenAsync());

            Assert.True((await client.GetListAsync()).ReturnValue);

            Assert.Equal(new[] { "Welcome", "Maintenance" }, client.List.Select(a => a.Title));
            Assert.Equal(2, client.List[1].Level);
            // Unlike GameSearch2, the announcement client fails in its constructor when the
            // session has no ID.
            Assert.Throws<NullReferenceException>(() => new AnnouncementClient(XLiveGameManager2.CreateSession("key")));
        }

        [Fact]
        public async Task UtcTimeIsTheServicesClock()
        {
            TimeClient client = new TimeClient();

            Assert.True((await client.GetUTCTimeAsync()).ReturnValue);

            Assert.Equal(DateTimeKind.Utc, client.UTCTime.Kind);
            // The window runs from five seconds before the check to one second after it, since the
            // reply was produced just before the assertion runs.
            Assert.InRange(client.UTCTime, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(1));
            // A canned Error element fed through the time client must come back as the result's
            // ErrorCode and ErrorMessage.
            ProcessResult error = ServiceFixture.Reply(XLiveServiceManager.TimeService, client, "Tools.UtcNow",
                "<Error><ErrorCode>10013</ErrorCode><ErrorMessage>Busy</ErrorMessage><Level>Error</Level></Error>");
            Assert.Equal(10013, error.ErrorCode);
            Assert.Equal("Busy", error.ErrorMessage);
        }

        [Fact]
        public void Versions()
        {
            // GetPackageVersion follows whatever process runs the tests, while GetVersion is a
            // fixed string.
            Version program = Assembly.GetEntryAssembly().GetName().Version;

            Assert.Equal("1.0.0.0", XLiveVersion2.GetVersion());
            Assert.Equal(program.ToString(), XLiveVersion2.GetPackageVersion());
        }
    }
}
