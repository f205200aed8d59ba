/*
 * Represents a player whose identity, presence, profile and related lists can be created from
 * Windows Runtime through a factory. The lists of scores, games, friends, followings, followers,
 * strangers and achievements are built empty when the object is made and are handed out by
 * reference. Each async method runs on the thread pool, passes this player object to
 * XLiveServiceManager.PlayerService, and turns any exception into a ProcessResult, so callers
 * check the result rather than catching errors.
 */
using ElviRix.Service;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;

namespace ElviRix
{
    /// <summary>
    /// Windows Runtime callers reach the two constructors through IOnlinePlayerFactory. Both
    /// attributes carry the same version value.
    /// </summary>
    [ActivatableAttribute(typeof(IOnlinePlayerFactory), 589826)]
    [VersionAttribute(589826)]
    sealed class OnlinePlayer2 : IPlayer, IAsyncObject
    {
        /// <summary>
        /// Every list is created here and no setter replaces it, so the list getters in this class
        /// do not return null. Callers add and remove items on these shared instances.
        /// </summary>
        private IList<ScoreClient> m_MyScores = new List<ScoreClient>();
        private IList<MyGame2> m_MyGames = new List<MyGame2>();
        private IList<IPlayer> m_MyFriends = new List<IPlayer>();
        private IList<IPlayer> m_Followings = new List<IPlayer>();
        private IList<IPlayer> m_Followers = new List<IPlayer>();
        private IList<IPlayer> m_Strangers = new List<IPlayer>();
        private IList<AchievementItem> m_RencentAchievements = new List<AchievementItem>();
        private IList<AchievementPager> m_GameAchievement = new List<AchievementPager>();

        /// <summary>
        /// With this constructor Title stays null. Photo, OnlineStates, FollowState and Profile
        /// keep their defaults in both constructors.
        /// </summary>
        public OnlinePlayer2(
            [In] string ID,
            [In] string Account)
        {
            // "this." is needed because the parameter ID hides the property of the same name.
            // Without it the parameter would be assigned to itself and the property would stay
            // null.
            this.ID = ID;
            AccountName = Account;
        }

        public OnlinePlayer2(
            [In] string ID,
            [In] string Account,
            [In] string Title)
        {
            this.ID = ID;
            AccountName = Account;
            this.Title = Title;
        }

        public string ID { get; set; }
        public string AccountName { get; set; }
        public string Title { get; set; }
        public XImage2 Photo { get; set; }
        public PresenceStatus OnlineStates { get; set; }
        /// <summary>
        /// Backing field with no checks in either accessor, so any InternalFollowState value is
        /// stored as given.
        /// </summary>
        private InternalFollowState m_FollowState;
        public InternalFollowState FollowState
        {
            get
            {
                return m_FollowState;
            }
            set
            {
                m_FollowState = value;
            }
        }
        /// <summary>
        /// Returns the same list instance on every call, so a change made through one reference is
        /// seen by every holder of this player.
        /// </summary>
        public IList<ScoreClient> MyScores
        {
            get
            {
                return m_MyScores;
            }
        }
        public IList<MyGame2> MyGames
        {
            get
            {
                return m_MyGames;
            }

        }
        public IList<IPlayer> MyFirends
        {
            get
            {
                return m_MyFriends;
            }
        }
        public IList<IPlayer> MyFollowings
        {
            get
            {
                return m_Followings;
            }
        }
        public IList<IPlayer> MyFollowers
        {
            get
            {
                return m_Followers;
            }
        }
        public IList<IPlayer> Strangers
        {
            get
            {
                return m_Strangers;
            }
        }
        public PlayerProfile2 Profile { get; set; }
        public IList<AchievementItem> RencentAchievements
        {
            get
            {
                return m_RencentAchievements;
            }

        }
        public IList<AchievementPager> GameAchievement
        {
            get
            {
                return m_GameAchievement;
            }

        }

        /// <summary>
        /// Task.Run moves the service call onto the thread pool. ConfigureAwait(false) keeps the
        /// continuation off the caller's context. AsAsyncOperation wraps the task as a Windows
        /// Runtime IAsyncOperation. Failures do not fault the operation and come back as a
        /// ProcessResult. The service receives null as its first argument and this player as its
        /// second.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetProfileAsync()
        {
            return Task.Run(async () =>
            {
                ProcessResult info;
                try
                {
                    info = await XLiveServiceManager.PlayerService.GetProfileAsync(null, this).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    // Exceptions are mapped field by field. For example, a thrown exception with
                    // HResult -2147467259 yields ErrorCode -2147467259, its Message as
                    // ErrorMessage, and the exception itself kept in InnerException for later
                    // inspection.
                    info = new ProcessResult()
                    {
                        ErrorCode = ex.HResult,
                        ErrorMessage = ex.Message,
                        InnerException = ex
                    };
                }
                return info;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Uses the same thread-pool, catch and wrap pattern as GetProfileAsync, passing only this
        /// player to the scores call.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetMyScoresAsync()
        {
            return Task.Run(async () =>
            {
                ProcessResult info;
                try
                {
                    info = await XLiveServiceManager.PlayerService.GetMyScoresAsync(this).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    info = new ProcessResult()
                    {
                        ErrorCode = ex.HResult,
                        ErrorMessage = ex.Message,
                        InnerException = ex
                    };
                }
                return info;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Uses the same pattern for the games call, with this player as its only argument.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetMyGamesAsync()
        {
            return Task.Run(async () =>
            {
                ProcessResult info;
                try
                {
                    info = await XLiveServiceManager.PlayerService.GetMyGamesAsync(this).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    info = new ProcessResult()
                    {
                        ErrorCode = ex.HResult,
                        ErrorMessage = ex.Message,
                        InnerException = ex
                    };
                }
                return info;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Calls GetFriendsAsync with a null follow state. The overload below passes an explicit
        /// state instead, so the two differ only in that second argument.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetMyFriendsAsync()
        {
            return Task.Run(async () =>
            {
                ProcessResult info;
                try
                {
                    info = await XLiveServiceManager.PlayerService.GetFriendsAsync(this, null).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    info = new ProcessResult()
                    {
                        ErrorCode = ex.HResult,
                        ErrorMessage = ex.Message,
                        InnerException = ex
                    };
                }
                return info;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Forwards the caller's followState unchanged to GetFriendsAsync. No check is made on it
        /// here, so any value reaches the service.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetMyFriendsAsync(
            [In] InternalFollowState followState)
        {
            return Task.Run(async () =>
            {
                ProcessResult info;
                try
                {
                    info = await XLiveServiceManager.PlayerService.GetFriendsAsync(this, followState).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    info = new ProcessResult()
                    {
                        ErrorCode = ex.HResult,
                        ErrorMessage = ex.Message,
                        InnerException = ex
                    };
                }
                return info;
            }).AsAsyncOperation();
        }
        /// <summary>
        /// Uses the same pattern for achievements. As in every method here, the returned operation
        /// completes with a ProcessResult whether or not the service call throws.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetMyAchievementsAsync()
        {
            return Task.Run(async () =>
            {
                ProcessResult info;
                try
                {
                    info = await XLiveServiceManager.PlayerService.GetMyAchievementsAsync(this).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    info = new ProcessResult()
                    {
                        ErrorCode = ex.HResult,
                        ErrorMessage = ex.Message,
                        InnerException = ex
                    };
                }
                return info;
            }).AsAsyncOperation();
        }
    }
}
