using System;
using System.Threading.Tasks;
using ElviRix;
using ElviRix.Service;
using ElviRix.Utility;
using Windows.Storage;
using Xunit;

namespace ElviRix.Tests
{
    /// <summary>
    /// The jobs that need no service: the stored password, restoring the saved player, the error
    /// table and a session without ID.
    /// </summary>
    [Collection("Service")]
    public class LocalTests
    {
        private readonly ServiceFixture m_Fixture;

        public LocalTests(ServiceFixture fixture)
        {
            m_Fixture = fixture;
            ApplicationData.Current.LocalSettings.Values.Clear();
        }

        [Fact]
        public void PasswordIsHeldEncryptedAndSurvivesALaterEncrypt()
        {
            OnlinePlayer3 player = new OnlinePlayer3(XLiveGameManager2.CreateSession("key"), "ann", "secret1", "");

            Assert.NotEqual("secret1", player.Password);
            // Decoded from Base64, the cipher of this seven-character password is 256 bytes.
            Assert.Equal(256, Convert.FromBase64String(player.Password).Length);
            Assert.Equal("secret1", CryptManager.Decrypt(player.Password));
            // Encrypting another value must not disturb what the stored password needs in order to
            // decrypt.
            CryptManager.Encrypt("another password");
            Assert.Equal("secret1", CryptManager.Decrypt(player.Password));
        }

        [Fact]
        public void CreateSessionRestoresTheSavedPlayer()
        {
            Settings.SaveItem("AccountName", "ann");
            Settings.SaveItem("Title", "Ann");
            Settings.SaveItem("PlayerID", "P1");
            Settings.SaveItem("AnonyoumsID", "anon-1");
            Settings.SaveItem("type", "Normal");

            // CreateSession builds the current player from the saved items and also becomes
            // XLiveGameManager2.CurrentSession.
            OpenXGame session = XLiveGameManager2.CreateSession("key");

            Assert.Equal("ann", session.CurrentPlayer.AccountName);
            Assert.Equal("Ann", session.CurrentPlayer.Title);
            Assert.Equal("P1", session.CurrentPlayer.ID);
            Assert.Equal(PrivacyLevel.Normal, session.CurrentPlayer.Type);
            Assert.Equal("anon-1", session.AnonymousID);
            Assert.Same(session, XLiveGameManager2.CurrentSession);
        }

        [Fact]
        public void CreateSessionWithNothingSavedGivesAFreshAnonymousPlayer()
        {
            OpenXGame first = XLiveGameManager2.CreateSession("key");
            OpenXGame second = XLiveGameManager2.CreateSession("key");

            Assert.True(first.CurrentPlayer.IsAnonymous);
            Assert.Equal(PrivacyLevel.Anonymous, first.CurrentPlayer.Type);
            Assert.True(Guid.TryParse(first.AnonymousID, out _));
            // With nothing saved, each call draws a new GUID as the anonymous ID.
            Assert.NotEqual(first.AnonymousID, second.AnonymousID);
        }

        [Fact]
        public void CreateSessionRefusesABlankSecretKey()
        {
            Assert.Throws<NullReferenceException>(() => XLiveGameManager2.CreateSession(" "));
        }

        [Fact]
        public void MakeErrorResultReportsKnownCodesOnly()
        {
            ProcessResult known = ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
            Assert.Equal(4103, known.ErrorCode);
            Assert.Equal("Game Session is Invalid", known.ErrorMessage);

            // MakeErrorResult gives ReturnValue false for codes in its table, such as 6401 and
            // 4371, and true for an unknown code such as 12345.
            Assert.False(ErrorHandler.MakeErrorResult(6401).ReturnValue);
            Assert.False(ErrorHandler.MakeErrorResult(4371).ReturnValue);
            Assert.True(ErrorHandler.MakeErrorResult(12345).ReturnValue);
        }

        [Fact]
        public async Task QueryWithoutSessionIdGives4103()
        {
            OpenXGame session = XLiveGameManager2.CreateSession("key");
            int sent = m_Fixture.Server.Requests.Count;

            ProcessResult result = await session.QueryAsync();

            Assert.Equal(4103, result.ErrorCode);
            Assert.Equal(sent, m_Fixture.Server.Requests.Count);
        }
    }
}
