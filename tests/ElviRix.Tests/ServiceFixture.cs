using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ElviRix;
using ElviRix.Service;
using Windows.Storage;
using XLiveServerStub;
using Xunit;

namespace ElviRix.Tests
{
    /// <summary>
    /// One game service stand-in for the whole run, reached as HttpClient's proxy. The session, the
    /// service table and the local settings are static, so every test class joins this collection.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public ServiceFixture()
        {
            Server = XLiveServer.Start(0);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
        }

        public XLiveServer Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }

        /// <summary>
        /// Clears the settings and opens a session as an anonymous player; each secret key is a
        /// game of its own.
        /// </summary>
        internal static async Task<OpenXGame> OpenAsync(string secretKey = "test-secret-key")
        {
            ApplicationData.Current.LocalSettings.Values.Clear();
            OpenXGame session = XLiveGameManager2.CreateSession(secretKey);
            Assert.True((await session.OpenAsync()).ReturnValue);
            return session;
        }

        /// <summary>
        /// Opens a session, creates a new account and logs it on.
        /// </summary>
        internal static async Task<OpenXGame> LogonAsync(string title, bool saved = false, string secretKey = "test-secret-key")
        {
            OpenXGame session = await OpenAsync(secretKey);
            string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.True((await session.CurrentPlayer.CreateAccountAsync(name, "pw-" + name, title)).ReturnValue);
            Assert.True((await session.CurrentPlayer.LogonAsync(name, "pw-" + name, saved)).ReturnValue);
            return session;
        }

        /// <summary>
        /// Hands a reply to the parser that the service registered for the command, as a request
        /// does when the reply arrives.
        /// </summary>
        internal static ProcessResult Reply(XLiveService service, IAsyncObject sender, string command, string reply)
        {
            XLiveTransport transport = XLiveTransport.Create(service);
            transport.Sender = sender;
            transport.Command = command;
            ProcessResult result = null;
            service.ProcessResult(transport, ref result, reply);
            return result;
        }

        /// <summary>
        /// Another account as the service's other players see it.
        /// </summary>
        internal static OnlinePlayer2 Other(OpenXGame session)
        {
            return new OnlinePlayer2(session.CurrentPlayer.ID, session.CurrentPlayer.AccountName);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
