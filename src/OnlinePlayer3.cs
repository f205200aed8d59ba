/*
 * Represents one player account inside a game session, and wraps each account, profile, friends
 * and follow operation as a WinRT IAsyncOperation that runs on the thread pool and passes the work
 * to the XLiveServiceManager services. Most operations turn an exception from a service into a
 * ProcessResult, while argument checks throw inside the task and so fault the returned operation
 * instead. Logon, social login and logoff write the session's current player fields into Settings
 * under fixed keys. Logoff also replaces the session's current player with a fresh anonymous
 * instance. The score, game, friend, follower and achievement lists start empty and are handed out
 * by reference, so other code fills them in place.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Threading.Tasks;
using ElviRix.Service;
using ElviRix.Utility;
using System.Runtime.InteropServices;
using Windows.Storage.Streams;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Activatable(typeof(IMyPlayerFactory), 589826u)]
    [Windows.Foundation.Metadata.Version(589826u)]
    internal sealed partial class OnlinePlayer3 : IPlayer, IAsyncObject, IMyPlayerClass
	{
        /// <summary>
        /// Backing field for FollowState; nothing else in this class reads or writes it.
        /// </summary>
        private InternalFollowState m_FollowState;
		/// <summary>
		/// Each collection is created once here and never reassigned. The getter-only properties
		/// below return these same instances, so callers and services fill and clear them in place
		/// rather than swapping them out.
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
        /// Holds the encrypted form written by the Password setter, or the raw value given to
        /// SetCryptPassword. It stays null until one of them stores something.
        /// </summary>
        private string m_Password = null;
        private IList<SocialMemberContract> m_SNSContracts = new List<SocialMemberContract>();
		/// <summary>
		/// A null session throws at once, on the caller's thread, because every async method reads
		/// CurrentSession. Passing "" as Password leaves m_Password null, since the setter skips
		/// blank values.
		/// </summary>
		public OnlinePlayer3([In] OpenXGame session, [In] string AccountName, [In] string Password, [In] string PlayerID)
		{
            if (session == null)
            {
                throw new NullReferenceException("Game Session can not be set null");
            }
			CurrentSession = session;
			ID = PlayerID;
			this.AccountName = AccountName;
			this.Password = Password;
			Title = "";
			Profile = null;
            FeatureStates = ServiceState.Start;
		}
		/// <summary>
		/// Builds an anonymous player: AccountName is "", so IsAnonymous is true and the follow
		/// methods return an error result without calling the service.
		/// </summary>
		public OnlinePlayer3([In] OpenXGame session) : this(session, "","", "")
		{
		}
		/// <summary>
		/// Saved decides whether the logged-on player is written to Settings; null is treated the
		/// same as false.
		/// </summary>
		public IAsyncOperation<ProcessResult> LogonAsync(string Account, string Password, bool? Saved)
		{
			return Task.Run(async () =>
			{
                // This check runs inside the task but outside the try, so a missing account or
                // password faults the returned operation rather than producing a ProcessResult.
                if (Account == null || Account == "" ||
                    Password == null || Password == "")
                {
                    throw new NullReferenceException("Account Name and Password can not be null");
                }
				AccountName = Account;
				this.Password = Password;
                // FeatureStates is reset to Start before logging on, so the check below only
                // passes if it has become Active by the time the logon returns.
                FeatureStates = ServiceState.Start;
				ProcessResult Ret = null;
				try
				{
                    Ret = await XLiveServiceManager.LoginService.PlayerLogonAsync(this);
                    if (Ret.ReturnValue)
                    {
                        // The session's current player is replaced only when it is not already
                        // this instance.
                        if (FeatureStates == ServiceState.Active && CurrentSession.CurrentPlayer != this)
                        {
                            CurrentSession.CurrentPlayer = this;
                        }
                        // The saved values are read from the session's current player, which is
                        // this instance only if the switch above happened or it already was. Null
                        // strings are written as "" so every key gets a value. The stored password
                        // is the encrypted form that the Password getter returns.
                        if (Saved != null && Saved.Value)
                        {
                            Settings.SaveItem("AnonyoumsID", CurrentSession.AnonymousID == null ? ""
                            : CurrentSession.AnonymousID);
                            Settings.SaveItem("PlayerID", CurrentSession.CurrentPlayer.ID == null ? ""
                                : CurrentSession.CurrentPlayer.ID);
                            Settings.SaveItem("AccountName", CurrentSession.CurrentPlayer.AccountName == null ? ""
                                : CurrentSession.CurrentPlayer.AccountName);
                            Settings.SaveItem("Title", CurrentSession.CurrentPlayer.Title);
                            Settings.SaveItem("Password", CurrentSession.CurrentPlayer.Password == null ? ""
                                : CurrentSession.CurrentPlayer.Password);
                            Settings.SaveItem("SocialLoginSucessToken", CurrentSession.CurrentPlayer.SocialLoginSucessToken == null ? ""
                                : CurrentSession.CurrentPlayer.SocialLoginSucessToken);
                            Settings.SaveItem("PhotoUrl", CurrentSession.CurrentPlayer.Photo == null ? ""
                                : CurrentSession.CurrentPlayer.Photo.Url.ToString());
                            Settings.SaveItem("type", CurrentSession.CurrentPlayer.Type.ToString());
                        }
                    }
				}
				catch (Exception ex)
				{
					// Any exception from the service call or from writing settings becomes a new
					// ProcessResult carrying its HResult, message and the exception itself, so
					// callers see the error through the result rather than a faulted operation.
					// The other catch blocks in this class work the same way.
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> LogoffAsync()
		{
			return Task.Run(async () =>
			{
				ProcessResult Ret = null;
				try
				{
					Ret = await XLiveServiceManager.LoginService.PlayerLogoffAsync(this);
                    if (Ret.ReturnValue)
                    {
                        // On a successful logoff, the player held by
                        // XLiveGameManager2.CurrentSession becomes a new anonymous OnlinePlayer3.
                        // When that is the same session as this player's CurrentSession, the keys
                        // below receive that player's values: "" for ID, AccountName and Title,
                        // and "" for password, token and photo URL, because those are null.
                        XLiveGameManager2.CurrentSession.CurrentPlayer = new OnlinePlayer3(XLiveGameManager2.CurrentSession);
                        Settings.SaveItem("AnonyoumsID", CurrentSession.AnonymousID == null ? ""
                        : CurrentSession.AnonymousID);
                        Settings.SaveItem("PlayerID", CurrentSession.CurrentPlayer.ID == null ? ""
                            : CurrentSession.CurrentPlayer.ID);
                        Settings.SaveItem("AccountName", CurrentSession.CurrentPlayer.AccountName == null ? ""
                            : CurrentSession.CurrentPlayer.AccountName);
                        Settings.SaveItem("Title", CurrentSession.CurrentPlayer.Title);
                        Settings.SaveItem("Password", CurrentSession.CurrentPlayer.Password == null ? ""
                            : CurrentSession.CurrentPlayer.Password);
                        Settings.SaveItem("SocialLoginSucessToken", CurrentSession.CurrentPlayer.SocialLoginSucessToken == null ? ""
                            : CurrentSession.CurrentPlayer.SocialLoginSucessToken);
                        Settings.SaveItem("PhotoUrl", CurrentSession.CurrentPlayer.Photo == null ? ""
                            : CurrentSession.CurrentPlayer.Photo.Url.ToString());
                        Settings.SaveItem("type", CurrentSession.CurrentPlayer.Type.ToString());
                    }
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> CreateAccountAsync(string accountName, string Pwd, string title)
		{
			return Task.Run(async () =>
			{
                // All three values must be non-empty; otherwise the task faults before any state
                // on this player changes.
                if (accountName == null || accountName == "" ||
                    Pwd == null || Pwd == "" ||
                    title == null || title == "")
                {
                    throw new NullReferenceException("User name, password and Title can not be null");
                }
				// The new account details are stored on this player before the service call, and
				// they stay there even if creation fails.
				AccountName = accountName;
				Password = Pwd;
				Title = title;
                FeatureStates = ServiceState.Start;
				ProcessResult Ret = null;
				try
				{
					// Passes the Password property, which by this point holds the encrypted form,
					// not the Pwd argument.
					Ret = await XLiveServiceManager.LoginService.CreateNewAccountAsync(this, AccountName, Password, Title);
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		/// <summary>
		/// Hands the social login token to the social service. Unlike LogonAsync, it does not set
		/// the session's current player here, and it saves settings on every success without a
		/// Saved flag.
		/// </summary>
		public IAsyncOperation<ProcessResult> SocialLoginAsync(string token)
		{
			return Task.Run(async () =>
			{
				ProcessResult Ret = null;
				try
				{
                    Ret = await XLiveServiceManager.SocialService.GetSocialLoginResultAsync(this, token);
                    if (Ret.ReturnValue)
                    {
                        Settings.SaveItem("AnonyoumsID", CurrentSession.AnonymousID == null ? ""
                            : CurrentSession.AnonymousID);
                        Settings.SaveItem("PlayerID", CurrentSession.CurrentPlayer.ID == null ? ""
                            : CurrentSession.CurrentPlayer.ID);
                        Settings.SaveItem("AccountName", CurrentSession.CurrentPlayer.AccountName == null ? ""
                            : CurrentSession.CurrentPlayer.AccountName);
                        Settings.SaveItem("Title", CurrentSession.CurrentPlayer.Title);
                        Settings.SaveItem("Password", CurrentSession.CurrentPlayer.Password == null ? ""
                            : CurrentSession.CurrentPlayer.Password);
                        Settings.SaveItem("SocialLoginSucessToken", CurrentSession.CurrentPlayer.SocialLoginSucessToken == null ? ""
                            : CurrentSession.CurrentPlayer.SocialLoginSucessToken);
                        Settings.SaveItem("PhotoUrl", CurrentSession.CurrentPlayer.Photo == null ? ""
                            : CurrentSession.CurrentPlayer.Photo.Url.ToString());
                        Settings.SaveItem("type", CurrentSession.CurrentPlayer.Type.ToString());
                    }
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> UploadPhotoAsync(IBuffer Photo)
		{
			return Task.Run(async () =>
			{
				// The null check is inside the task, so a null Photo faults the operation rather
				// than returning a result.
				if (Photo == null)
				{
					throw new NullReferenceException();
				}
				ProcessResult Ret = null;
				try
				{
					 Ret = await XLiveServiceManager.LoginService.UploadPlayerPhotoAsync(this);
					string FileName = null;
					// The upload takes three steps. The login service returns a file name in Tag,
					// XImageManager sends the bytes under that name, and on success the session is
					// queried again. If the first call fails or yields no usable name, its result
					// is returned unchanged and nothing is uploaded.
					if (Ret.ReturnValue && (FileName = Ret.Tag as string) != null && FileName.Trim() != "" && Photo != null)
					{
						ProcessResult UploadRet = await XImageManager.UploadXImage(FileName, Photo);
						// A failed upload is what the caller gets.
						Ret = UploadRet;
						if (UploadRet.ReturnValue)
						{
							// On success the caller receives the result of the session query, not
							// of the upload.
							Ret = await CurrentSession.QueryAsync();
						}
					}
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> GetProfileAsync()
		{
			return Task.Run(async () =>
			{
				ProcessResult Ret = null;
				try
				{
					Ret = await XLiveServiceManager.PlayerService.GetProfileAsync(null, this);
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> GetMyScoresAsync()
		{
			return Task.Run(async () =>
			{
				ProcessResult Ret = null;
				try
				{
					Ret = await XLiveServiceManager.PlayerService.GetMyScoresAsync(this);
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> GetMyGamesAsync()
		{
			return Task.Run(async () =>
			{
				// Unlike the other getters there is no try/catch here, so a service exception
				// faults the returned operation instead of becoming a ProcessResult.
				return await XLiveServiceManager.PlayerService.GetMyGamesAsync(this);
			}).AsAsyncOperation();
		}
		public IAsyncOperation<ProcessResult> GetMyFriendsAsync()
		{
			return Task.Run(async () =>
			{
				ProcessResult Ret = null;
				try
				{
					// Asks for friends with a null follow state; the overload below passes a given
					// InternalFollowState to the same service call.
					Ret = await XLiveServiceManager.PlayerService.GetFriendsAsync(this, null);
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
        public IAsyncOperation<ProcessResult> GetMyFriendsAsync(InternalFollowState followState)
        {
            return Task.Run(async () =>
            {
                ProcessResult Ret = null;
                try
                {
                    Ret = await XLiveServiceManager.PlayerService.GetFriendsAsync(this, followState);
                }
                catch (Exception ex)
                {
                    Ret = new ProcessResult();
                    Ret.ErrorCode = ex.HResult;
                    Ret.ErrorMessage = ex.Message;
                    Ret.InnerException = ex;
                }
                return Ret;
            }).AsAsyncOperation();
        }
		public IAsyncOperation<ProcessResult> GetMyAchievementsAsync()
		{
			return Task.Run(async () =>
			{
				ProcessResult Ret = null;
				try
				{
					Ret = await XLiveServiceManager.PlayerService.GetMyAchievementsAsync(this);
				}
				catch (Exception ex)
				{
					Ret = new ProcessResult();
					Ret.ErrorCode = ex.HResult;
					Ret.ErrorMessage = ex.Message;
					Ret.InnerException = ex;
				}
				return Ret;
			}).AsAsyncOperation();
		}
        public SocialMemberContract GetSNSContractAsync(SocialNetworkProvider provider)
        {
            // Returns null for an anonymous player or when no contracts are held.
            if (IsAnonymous || SNSContracts.Count() <= 0)
            {
                return null;
            }
            else
            {
                // Matches by provider ID rather than by reference, so a different provider object
                // with the same ID still finds the contract; returns null when none matches.
                return SNSContracts.FirstOrDefault(s => s.Provider.ID == provider.ID);
            }
        }
        public OpenXGame CurrentSession { get; set; }
        public string PlayerTicket { get; set; }
        /// <summary>
        /// Written to Settings as its ToString name under the "type" key.
        /// </summary>
        public PrivacyLevel Type { get; set; }
        public ServiceState FeatureStates { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// unique account name for login(local account only)
        /// </summary>
        public string AccountName { get; set; }
        /// <summary>
        /// user nick name
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// user photo infomation
        /// </summary>
        public XImage2 Photo { get; set; }
        /// <summary>
        /// online states on current game
        /// </summary>
        public PresenceStatus OnlineStates { get; set; }
        /// <summary>
        /// Friend's FollowState with current player
        /// </summary>
        public InternalFollowState FollowState { get { return m_FollowState; } set { m_FollowState = value; } }
        /// <summary>
        /// user highscore on every games
        /// </summary>
        public IList<ScoreClient> MyScores { get { return m_MyScores; } }
        /// <summary>
        /// user playing games
        /// </summary>
        public IList<MyGame2> MyGames { get { return m_MyGames; } }
        /// <summary>
        /// user's friend list
        /// </summary>
        public IList<IPlayer> MyFirends { get { return m_MyFriends; } }
        public IList<IPlayer> MyFollowings { get { return m_Followings; } }
        public IList<IPlayer> MyFollowers { get { return m_Followers; } }
        /// <summary>
        /// Player without follow relationship with current player
        /// </summary>
        public IList<IPlayer> Strangers { get { return m_Strangers; } }
        /// <summary>
        /// user's profile on every games
        /// </summary>
        public PlayerProfile2 Profile { get; set; }
        /// <summary>
        /// user's latest achievement
        /// </summary>
        public IList<AchievementItem> RencentAchievements { get { return m_RencentAchievements; } }
        /// <summary>
        /// user's achievement on every games
        /// </summary>
        public IList<AchievementPager> GameAchievement { get { return m_GameAchievement; } }
        /// <summary>
        /// user statue is Anonymous
        /// </summary>
        public bool IsAnonymous
        {
            get
            {
                // Whitespace-only names also count as anonymous. Trim is called directly, so
                // AccountName must not be null when this is read; both constructors and LogonAsync
                // set it to a string.
                return AccountName.Trim() == "";
            }
        }
        internal string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                // Null or blank values are ignored and leave the previous password in place.
                // Anything else is encrypted before it is stored, so reading the property back
                // gives the encrypted form, not the value assigned.
                if (value != null && value.Trim() != "")
                {
                    m_Password = CryptManager.Encrypt(value);
                }
            }
        }
        /// <summary>
        /// Stores the value as given, skipping both the encryption and the blank check. Use it for
        /// a value already in the form the Password getter returns, since assigning that to
        /// Password would encrypt it a second time.
        /// </summary>
        internal void SetCryptPassword(string Pwd)
        {
            m_Password = Pwd;
        }
        /// <summary>
        /// Written to Settings under "SocialLoginSucessToken" after logon, social login and logoff;
        /// nothing in this class assigns it.
        /// </summary>
        internal string SocialLoginSucessToken { get; set; }
        /// <summary>
        /// Same list object that SNSContracts exposes, given to internal code so it can add or
        /// remove contracts.
        /// </summary>
        internal IList<SocialMemberContract> WritableSNSContracts { get { return m_SNSContracts; } }
        /// <summary>
        /// Typed as IEnumerable so public callers read the contracts without Add or Remove on the
        /// declared type.
        /// </summary>
        public IEnumerable<SocialMemberContract> SNSContracts
        {
            get
            {
                return m_SNSContracts.AsEnumerable();
            }
        }
        public IAsyncOperation<ProcessResult> AddFollowAsync(IPlayer FollowPlayer)
        {
            return Task.Run(async () =>
            {
                // A null target throws inside the task and faults the operation. An anonymous
                // player gets an error result, and the friends service is not called.
                if (FollowPlayer == null)
                {
                    throw new NullReferenceException("Current Player of Game Session can not be null or Anonymous player");
                }
                
                if (IsAnonymous)
                {
                   return ErrorHandler.MakeErrorResult(ErrorHandler.CAN_NOT_FOLLOW_WITH_ANONYMOUS);
                }

                return await XLiveServiceManager.FriendsService.AddFollowAsync(this, FollowPlayer);
            }).AsAsyncOperation();
        }
        public IAsyncOperation<ProcessResult> RemoveFollowAsync(IPlayer FollowPlayer)
        {
            return Task.Run(async () =>
            {
                // Applies the same two checks as AddFollowAsync before calling RemoveFollowAsync
                // on the friends service.
                if (FollowPlayer == null)
                {
                    throw new NullReferenceException("Current Player of Game Session can not be null or Anonymous player");
                }

                if (IsAnonymous)
                {
                    return ErrorHandler.MakeErrorResult(ErrorHandler.CAN_NOT_FOLLOW_WITH_ANONYMOUS);
                }

                return await XLiveServiceManager.FriendsService.RemoveFollowAsync(this, FollowPlayer);
            }).AsAsyncOperation();
        }
        public IAsyncOperation<ProcessResult> ShowFollowAsync(IPlayer FollowPlayer)
        {
            return Task.Run(async () =>
            {
                // Applies the same two checks as AddFollowAsync before calling ShowFollowAsync on
                // the friends service.
                if (FollowPlayer == null)
                {
                    throw new NullReferenceException("Current Player of Game Session can not be null or Anonymous player");
                }

                if (IsAnonymous)
                {
                    return ErrorHandler.MakeErrorResult(ErrorHandler.CAN_NOT_FOLLOW_WITH_ANONYMOUS);
                }

                return await XLiveServiceManager.FriendsService.ShowFollowAsync(this, FollowPlayer);
            }).AsAsyncOperation();
        }
	}
}
