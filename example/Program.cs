// A game's use of the library: open a session, create an account and log on, submit a score,
// print the high scores and close. The game service stand-in runs in this process.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ElviRix;
using Windows.Storage;
using XLiveServerStub;

namespace ElviRix.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            using (XLiveServer server = XLiveServer.Start(0))
            {
                HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Port);
                // The stand-in starts empty on every run, so the player that an earlier run saved is
                // forgotten too.
                ApplicationData.Current.LocalSettings.Values.Clear();

                OpenXGame session = XLiveGameManager2.CreateSession("example-secret-key");
                Print("Open session", await session.OpenAsync());
                Console.WriteLine("  session {0}, game {1} ({2}), timeout {3}", session.ID, session.GameID, session.Profile.Name, session.TimeOut);

                string account = "player" + DateTime.Now.Ticks;
                OnlinePlayer3 player = session.CurrentPlayer;
                Print("Create account " + account, await player.CreateAccountAsync(account, "secret", "Example Player"));
                Print("Log on", await player.LogonAsync(account, "secret", true));
                Console.WriteLine("  player {0} ({1}), {2}", player.ID, player.Title, player.Type);

                Leaderboard2 leaderboard = new Leaderboard2(session, "high-score");
                Print("Submit score 4200", await leaderboard.SubmitScoreAsync(ValueKind.Int, 4200));
                Print("High scores", await leaderboard.GetHighScoresAsync());
                foreach (ScoreClient score in leaderboard.Scores)
                {
                    Console.WriteLine("  {0}. {1} {2}", score.Rank, score.Title, score.Value);
                }

                Print("Close session", await session.CloseAsync());
                Console.WriteLine("  state {0}", session.States);
            }
        }

        private static void Print(string job, ProcessResult result)
        {
            Console.WriteLine(result.ReturnValue ? "{0}: ok" : "{0}: error {1} {2}", job, result.ErrorCode, result.ErrorMessage);
        }
    }
}
