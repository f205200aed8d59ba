using static ElviRix.Service.XLiveServiceManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;


namespace ElviRix
{
    /// <summary>
    ///  Leaderboard experience API
    /// </summary>
    [Activatable(typeof(ILeaderboardFactory), 589826u)]
    [Version(589826u)]
    internal sealed class Leaderboard2 : IAsyncObject,
        IPaging, ILeaderboardClass
    {
        private OpenXGame m_Session;
        private LeaderboardIdentity m_Profile;
        private string m_Key;
        private IList<ScoreClient> m_Scores = new List<ScoreClient>();


        /// <summary>
        /// The constructor to use a Leaderboard with the API
        /// </summary>
        /// <param name="session"> Game session </param>
        /// <param name="LeaderboardKey"> Leaderboard key to be callable </param>
        public Leaderboard2([In] OpenXGame session, [In] string LeaderboardKey)
            : base()
        {
            // Both arguments are required. A null key would also be rejected by the Key setter,
            // but this check stops construction before any field is set.
            if (session == null ||
                LeaderboardKey == null)
                throw new NullReferenceException();
            this.m_Session = session;
            this.Key = LeaderboardKey;
            this.m_Profile = session.LeaderboardProfiles.FirstOrDefault(p => p.ID == LeaderboardKey);
            // Each new instance starts at offset 0 with a page size of 30 until a paged overload
            // changes them.
            this.Offset = 0;
            this.Size = 30;
        }


        #region Preferences
        public int Offset { get; private set; }
        public int Size { get; private set; }
        public bool CanNext
        {
            get
            {
                // CanNext is true only when the last page filled the requested size: with Size 30,
                // 30 scores gives true and 29 gives false. A Size of 0 always gives true, even
                // with no scores.
                if (this.Size > this.m_Scores.Count)
                    return false;
                return true;
            }
        }

        public string Key
        {
            get { 
                // A non-blank Profile ID takes precedence over the key given to the constructor.
                // The stored key is used only when Profile or its ID is null, empty or whitespace.
                if(this.Profile != null &&
                    this.Profile.ID != null &&
                    this.Profile.ID.Trim() != "")
                    return this.Profile.ID;
                return this.m_Key;
            }
            protected set
            {
                if (value == null)
                    throw new NullReferenceException();
                this.m_Key = value;
            }
        }
        public IList<ScoreClient> Scores
        {
            get
            {
                return this.m_Scores;
            }
        } 
        public OpenXGame Session
        {
            get { return this.m_Session; }
        }
        public LeaderboardIdentity Profile
        {
             get { return this.m_Profile; }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Get highs scores page by page
        /// The CanNext time boolean field would autoupdate based on scores results,
        /// When this method would be called.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetHighScoresAsync()
        {
            // Task.Run moves the work off the caller's thread. Any exception from the service is
            // caught and turned into a ProcessResult carrying its HResult, message and the
            // exception itself, so the returned operation completes with a result rather than
            // faulting.
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    result = await LeaderboardService.GetHighScoresAsync(this);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        ///  Get high scores with season type, offset, and page size.
        ///  The CanNext time boolean field would autoupdate based on scores results.
        /// </summary>
        /// <param name="timeRange"> Time range of a score </param>
        /// <param name="offset"> Offset the pages values </param>
        /// <param name="pageSize"> define the retuned page size </param>
        public IAsyncOperation<ProcessResult> GetHighScoresAsync(RankPeriod timeRange,
            int offset, int pageSize)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    // Offset and Size are stored on the instance before the call, because the
                    // service receives only this object and reads the paging from it. Their new
                    // values stay in effect for later calls that take no paging arguments.
                    this.Offset = offset;
                    this.Size = pageSize;
                    result = await LeaderboardService.GetHighScoresAsync(this, timeRange);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        ///  Get high scores with season type, offset, and page size.
        ///  The CanNext time boolean field would autoupdate based on scores results.
        /// </summary>
        /// <param name="timeRange"> Time range of a score </param>
        /// <param name="offset"> Offset the pages values </param>
        /// <param name="pageSize"> define the retuned page size </param>
        public IAsyncOperation<ProcessResult> GetHighScoresAsync(
             RankPeriod timeRange, Nullable<SortOrder> sortType, int offset, int pageSize)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    // The paging is stored first so that the service call that follows sees it.
                    // Unlike the overload above, timeRange and sortType are passed on here.
                    this.Offset = offset;
                    this.Size = pageSize;
                    result = await LeaderboardService.GetHighScoresAsync(this, timeRange, sortType);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Gets the current UserPrincipal In-game score from the 
        /// leaderboard key
        /// </summary>
        /// <returns> Async Operation Result</returns>
        public IAsyncOperation<ProcessResult> GetMyScoresAsync()
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    // This uses whatever Offset and Size were last stored, which are 0 and 30 if
                    // no paged overload has run.
                    result = await LeaderboardService.GetMyScoresAsync(this);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Gets the current UserPrincipal In-game score from the 
        /// leaderboard key with a given offset. 
        /// </summary>
        /// <param name="offset"> offset the values pages </param>
        /// <param name="pageSize"> Size of the pages.</param>
        /// <returns> Async Operation Result</returns>
        public IAsyncOperation<ProcessResult> GetMyScoresAsync(int offset, int pageSize)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    // The page settings are stored before the call and persist on the instance for
                    // later calls.
                    this.Offset = offset;
                    this.Size = pageSize;
                    result = await LeaderboardService.GetMyScoresAsync(this);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Get a list of UserPrincipal's Friends score from the 
        /// leaderboard.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetFriendsScoreAsyncs()
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    // This uses the Offset and Size last stored on this instance.
                    result = await LeaderboardService.GetFriendsScoresAsync(this);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Get a list of UserPrincipal's Friends score from the 
        /// leaderboard.
        /// </summary>
        /// <param name="offset"> offset the values pages</param>
        /// <param name="pageSize"> Size of the pages.</param>
        public IAsyncOperation<ProcessResult> GetFriendsScoreAsyncs(int offset, int pageSize)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                try
                {
                    // These settings persist, so a later GetFriendsScoreAsyncs() without arguments
                    // keeps this offset and page size.
                    this.Offset = offset;
                    this.Size = pageSize;
                    result = await LeaderboardService.GetFriendsScoresAsync(this);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Gets players scores by account
        /// </summary>
        /// <param name="Accounts"> Account nickname</param>
        public IAsyncOperation<ProcessResult> GetPlayersScoresByAccountAsync(
            params string[] Accounts)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                // The accounts are joined with commas and no spaces: { "a", "b", "c" } becomes
                // "a,b,c", a single account gives just its name, and an empty array gives an empty
                // string. A null array throws here, outside the try, so the operation faults
                // instead of returning an error result.
                var stringBuilder = new StringBuilder();
                for (int i = 0; i < Accounts.Length; i++)
                {
                    stringBuilder.Append(Accounts[i]);
                    if (i != Accounts.Length - 1)
                        stringBuilder.Append(",");
                }
                try
                {
                    result = await LeaderboardService.GetPlayersScoresByAccountAsync(this, stringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Gets players scores by account
        /// </summary>
        /// <param name="offset"> offset the values pages </param>
        /// <param name="pageSize"> Size of the pages.</param>
        /// <param name="Accounts"> Account nickname</param>
        public IAsyncOperation<ProcessResult> GetPlayersScoresByAccountAsync(
            int offset, int pageSize, params string[] Accounts)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                // Here the paging is set outside the try, before the account list is built.
                this.Offset = offset;
                this.Size = pageSize;
                var stringBuilder = new StringBuilder();
                for (int i = 0; i < Accounts.Length; i++)
                {
                    stringBuilder.Append(Accounts[i]);
                    if (i != Accounts.Length - 1)
                        stringBuilder.Append(",");
                }
                try
                {
                    result = await LeaderboardService.GetPlayersScoresByAccountAsync(this, stringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Gets players scores by player id
        /// </summary>
        /// <param name="players"> PlayerID</param>
        public IAsyncOperation<ProcessResult> GetPlayersScoresAsync(
            params OnlinePlayer3[] players)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                // Each player's ID is appended, and the entries are comma-joined as for accounts.
                // An empty array sends an empty string, and a null array faults the operation
                // because this runs outside the try.
                var stringBuilder = new StringBuilder();
                for (int i = 0; i < players.Length; i++)
                {
                    stringBuilder.Append(players[i].ID);
                    if (i != players.Length - 1)
                        stringBuilder.Append(",");
                }
                try
                {
                    result = await LeaderboardService.GetPlayersScoresByPlayerIDAsync(this, stringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Gets players scores by player id
        /// </summary>
        /// <param name="offset"> offset the values pages </param>
        /// <param name="pageSize"> Size of the pages.</param>
        /// <param name="players"> PlayerID</param>
        public IAsyncOperation<ProcessResult> GetPlayersScoresAsync(int offset,
           int pageSize, params OnlinePlayer3[] players)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                // The paging is stored before the player list is built, so it changes even if
                // building the list throws.
                this.Offset = offset;
                this.Size = pageSize;
                var stringBuilder = new StringBuilder();
                for (int i = 0; i < players.Length; i++)
                {
                    stringBuilder.Append(players[i].ID);
                    if (i != players.Length - 1)
                        stringBuilder.Append(",");
                }
                try
                {
                    result = await LeaderboardService.GetPlayersScoresByPlayerIDAsync(this, stringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        /// <summary>
        ///  Validate and define if the value is a valid type of
        ///  Leaderboard score (int, float, TimeSpan)
        /// </summary>
        /// <param name="score"> Test value </param>
        private void ValidateScoreType(object score)
        {
            bool isInt = false;
            bool isFloat = false;
            bool isTimeSpan = false;
            if (score is int)
                isInt = true;
            if (score is float)
                isFloat = true;
            if (score is TimeSpan)
                isTimeSpan = true;
            if (isInt || isFloat || isTimeSpan)
                return;
            throw new ArgumentException("score is not a valid type, make sure the " +
                "score is type of int, float or TimeSpan");
        }
        /// <summary>
        /// To save a in-game score and upload to the Open X Live service
        /// </summary>
        /// <param name="type"> define it is low or high score </param>
        /// <param name="score"> in-game score type of int, float, or time span </param>
        public IAsyncOperation<ProcessResult> SubmitScoreAsync(
             ValueKind type, object score)
        {
            return Task.Run(async () =>
            {
                // This delegates with no rating and no comment, so the model keeps its default
                // rating and a null comment.
                return await this.SubmitScoreAsync(type, score, null, null);
            }).AsAsyncOperation();
        }
        /// <summary>
        /// To save a in-game score and upload to the Open X Live service
        /// </summary>
        /// <param name="type"> define it is low or high score </param>
        /// <param name="score"> in-game score type of int, float, or time span </param>
        /// <param name="UserRating"> Rating of the Player, min of 0 - 5 </param>
        /// <param name="Comments"> Comments of the score</param>
        public IAsyncOperation<ProcessResult> SubmitScoreAsync(
            ValueKind type, object score, Nullable<float> UserRating, string Comments)
        {
            return Task.Run(async () =>
            {
                ProcessResult result;
                ScoreClient model;
                // Validation runs before the try, so an invalid score type faults the returned
                // operation instead of producing an error result.
                this.ValidateScoreType(score);
                model = new ScoreClient();
                model.GameId = this.Session.GameID;
                // The game name is copied only when the session has a profile; otherwise it stays
                // unset.
                if (this.Session.Profile != null)
                    model.GameName = this.Session.Profile.Name;
                // The anonymous ID is always sent. The player ID and title are filled in only for
                // a non-anonymous player, so an anonymous score carries no player identity.
                model.IsAnonymous = this.Session.CurrentPlayer.IsAnonymous;
                model.AnonymousID = this.Session.AnonymousID;
                if (!model.IsAnonymous)
                {
                    model.PlayerID = this.Session.CurrentPlayer.ID;
                    model.Title = this.Session.CurrentPlayer.Title;
                }
                // Key resolves to the profile ID when one is set, so the score goes to that
                // leaderboard rather than to the constructor key.
                model.LeaderboardId = this.Key;
                model.Type = type;
                model.Value = score;
                // A null rating leaves the model's default rating in place. The value is forwarded
                // as given, without being clamped to any range.
                if (UserRating != null)
                    model.UserRating = UserRating.Value;
                model.Comments = Comments;
                try
                {
                    // The model is built fully before this call, and any exception from the
                    // service becomes an error result.
                    result = await LeaderboardService.SubmitScoreAsync(this, this.Session, model);
                }
                catch (Exception ex)
                {
                    result = new ProcessResult();
                    result.ErrorCode = ex.HResult;
                    result.ErrorMessage = ex.Message;
                    result.InnerException = ex;
                }
                return result;
            }).AsAsyncOperation();
        }
        #endregion
    }
}
