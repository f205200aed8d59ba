using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ElviRix;
using ElviRix.Service;
using ElviRix.Utility;
using Windows.Security.Cryptography;
using Xunit;

namespace ElviRix.Tests
{
    /// <summary>
    /// Opening and closing a session, and the current player's logon jobs, against the stand-in.
    /// </summary>
    [Collection("Service")]
    public class SessionTests
    {
        private readonly ServiceFixture m_Fixture;

        /// <summary>
        /// xUnit passes the single ServiceFixture instance that every class in the "Service"
        /// collection shares.
        /// </summary>
        public SessionTests(ServiceFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public async Task OpenFillsTheSession()
        {
            OpenXGame session = await ServiceFixture.OpenAsync();

            Assert.True(session.IsValid);
            Assert.StartsWith("game-", session.GameID);
            Assert.Equal(1800, session.TimeOut);
            Assert.Equal(RequestState.RequestSucceed, session.SNSProvidersState);
            // The later social-login test looks up two of these providers by ID, "circle" and
            // "notes".
            Assert.Equal(2, session.SNSProviders.Count());
            Assert.Equal(session.GameID, session.Profile.ID);
            Assert.Equal(new[] { "high-score", "accuracy", "best-time" }, session.LeaderboardProfiles.Select(p => p.ID));
        }

        [Fact]
        public void ASessionIDAmidWhitespaceIsKeptTrimmed()
        {
            OpenXGame session = XLiveGameManager2.CreateSession("key");
            // The session ID sits between a newline and indentation, and the test expects the
            // parser to store it as "s-1".
            string reply = "<GameSession GameID=\"g\" State=\"1\" Timeout=\"60\">\n  s-1\n</GameSession>";

            // Reply builds a transport whose sender is this session, so the parser writes the
            // session ID and other fields into it.
            Assert.True(ServiceFixture.Reply(XLiveServiceManager.LoginService, session, "Logon.CreateSession", reply).ReturnValue);
            Assert.Equal("s-1", session.ID);
            // The same reply must also parse under the query command, which is tested here without
            // a server round trip.
            Assert.True(ServiceFixture.Reply(XLiveServiceManager.LoginService, session, "Logon.QuerySession", reply).ReturnValue);
        }

        [Fact]
        public async Task QueryThenCloseSavesThePlayer()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Closer");

            Assert.True((await session.QueryAsync()).ReturnValue);
            Assert.True((await session.CloseAsync()).ReturnValue);

            Assert.Equal(ServiceState.Close, session.States);
            // After closing, the account name and anonymous ID are read back from Settings under
            // these exact keys.
            Assert.Equal(session.CurrentPlayer.AccountName, Settings.GetValue("AccountName"));
            Assert.Equal(session.AnonymousID, Settings.GetValue("AnonyoumsID"));
        }

        [Fact]
        public async Task CreateAccountThenLogon()
        {
            OpenXGame session = await ServiceFixture.OpenAsync();
            OnlinePlayer3 player = session.CurrentPlayer;

            // Adding the session ID to the account name makes it differ from session to session on
            // the same server.
            Assert.True((await player.CreateAccountAsync("ann" + session.ID, "secret", "Ann")).ReturnValue);
            ProcessResult result = await player.LogonAsync("ann" + session.ID, "secret", true);

            Assert.True(result.ReturnValue, result.ErrorMessage);
            Assert.StartsWith("P", player.ID);
            Assert.False(string.IsNullOrEmpty(player.PlayerTicket));
            Assert.Equal(PrivacyLevel.Normal, player.Type);
            Assert.Same(player, session.CurrentPlayer);
        }

        [Fact]
        public async Task LogonWithAWrongPasswordGivesTheServiceError()
        {
            OpenXGame first = await ServiceFixture.LogonAsync("Bob");
            string account = first.CurrentPlayer.AccountName;
            // Opening again clears the settings and starts an anonymous session, so this logon has
            // only the account name and the wrong password to go on.
            OpenXGame session = await ServiceFixture.OpenAsync();

            ProcessResult result = await session.CurrentPlayer.LogonAsync(account, "wrong", false);

            // The code and message are the ones the service sent, passed through unchanged in the
            // ProcessResult.
            Assert.Equal(10003, result.ErrorCode);
            Assert.Equal("Wrong account or password", result.ErrorMessage);
            Assert.Equal(PrivacyLevel.Anonymous, session.CurrentPlayer.Type);
            Assert.Null(session.CurrentPlayer.PlayerTicket);
        }

        [Fact]
        public async Task LogonWithAnEmptyAccountFaultsBeforeAnyRequest()
        {
            OpenXGame session = await ServiceFixture.OpenAsync();
            // The count is taken before the call, so an equal count afterwards shows the empty
            // account failed before anything was sent.
            int sent = m_Fixture.Server.Requests.Count;

            await Assert.ThrowsAsync<NullReferenceException>(async () => await session.CurrentPlayer.LogonAsync("", "secret", true));
            Assert.Equal(sent, m_Fixture.Server.Requests.Count);
        }

        [Fact]
        public async Task ASavedLogonOpensTheNextSessionAsThatPlayer()
        {
            OpenXGame first = await ServiceFixture.LogonAsync("Keeper", true);
            // Encrypt runs between the saved logon and the next session, and the next session must
            // still log on as the first player.
            CryptManager.Encrypt("a later password");

            // CreateSession is called directly instead of through the fixture, so the saved logon
            // stays in Settings and the player is already Normal before OpenAsync.
            OpenXGame next = XLiveGameManager2.CreateSession("test-secret-key");
            Assert.Equal(PrivacyLevel.Normal, next.CurrentPlayer.Type);
            ProcessResult result = await next.OpenAsync();

            Assert.True(result.ReturnValue, result.ErrorMessage);
            Assert.Equal(first.CurrentPlayer.ID, next.CurrentPlayer.ID);
            Assert.False(string.IsNullOrEmpty(next.CurrentPlayer.PlayerTicket));
        }

        [Fact]
        public async Task LogoffMakesThePlayerAnonymous()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Leaver", true);

            Assert.True((await session.CurrentPlayer.LogoffAsync()).ReturnValue);

            Assert.True(session.CurrentPlayer.IsAnonymous);
            // Logging off leaves an empty string as the saved account name, not a missing value.
            Assert.Equal("", Settings.GetValue("AccountName"));
        }

        [Fact]
        public async Task SocialLoginGivesASocialPlayerWithItsContract()
        {
            OpenXGame session = await ServiceFixture.OpenAsync();
            OnlinePlayer3 player = session.CurrentPlayer;

            // The service maps "circle-" to "circle:" in the account name. For example, session ID
            // "s7" gives "circle-carols7" and expects "circle:carols7".
            ProcessResult result = await player.SocialLoginAsync("circle-carol" + session.ID);

            Assert.True(result.ReturnValue, result.ErrorMessage);
            Assert.Equal(PrivacyLevel.Social, player.Type);
            Assert.Equal("circle:carol" + session.ID, player.AccountName);
            Assert.False(string.IsNullOrEmpty(player.PlayerTicket));
            Assert.Equal(player.SocialLoginSucessToken, Settings.GetValue("SocialLoginSucessToken"));

            Assert.True((await session.GetSocialProvidersAsync()).ReturnValue);
            SocialNetworkProvider circle = session.SNSProviders.First(p => p.ID == "circle");
            Assert.Equal(player.ID, player.GetSNSContractAsync(circle).MemberId);
            // The player logged in only through circle, so there is no contract for the notes
            // provider.
            Assert.Null(player.GetSNSContractAsync(session.SNSProviders.First(p => p.ID == "notes")));
        }

        [Fact]
        public async Task UploadPhotoSetsThePhotoTheServiceGave()
        {
            OpenXGame session = await ServiceFixture.LogonAsync("Painter");
            byte[] photo = { 137, 80, 78, 71, 1, 2, 3 };

            ProcessResult result = await session.CurrentPlayer.UploadPhotoAsync(CryptographicBuffer.CreateFromByteArray(photo));

            Assert.True(result.ReturnValue, result.ErrorMessage);
            Assert.Equal("http://api.playernet.example/photo/" + session.CurrentPlayer.ID, session.CurrentPlayer.Photo.Url.ToString());
            Assert.Equal(photo, await new HttpClient().GetByteArrayAsync(session.CurrentPlayer.Photo.Url));
            // Uploading an empty buffer returns a failed result and does not throw.
            Assert.False((await session.CurrentPlayer.UploadPhotoAsync(CryptographicBuffer.CreateFromByteArray(new byte[0]))).ReturnValue);
        }
    }
}
