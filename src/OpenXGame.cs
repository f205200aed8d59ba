/*
 * Keeps one game session with an online service, holding the current player, achievements,
 * leaderboard identities, online players and social network providers. The constructor restores
 * the player from cached settings through LoadPlayerInfo, and CloseAsync writes the player back
 * through SaveCache, so the cache persists between runs. OpenAsync sets the service language,
 * creates the session and then fetches providers, profile and leaderboard identities in that
 * order. Each remote call runs on a background task, needs a non-blank ID, and turns any exception
 * into a ProcessResult instead of throwing.
 */
using ElviRix.Service;
using ElviRix.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Foundation;
namespace ElviRix
{
  sealed partial class OpenXGame : IGame, IAsyncObject, IGameSessionClass
  {

    ApplicationDataContainer localSettings = Windows.Storage.ApplicationData.Current.LocalSettings;

    /// <summary>
    /// Backing field for CurrentPlayer; LoadPlayerInfo always assigns it, so the getter's null
    /// check only fires if a caller later sets CurrentPlayer to null.
    /// </summary>
    protected OnlinePlayer3 m_CurrentPlayer;
    List<LeaderboardIdentity> m_LeaderboardProfiles = new List<LeaderboardIdentity>();
    List<OnlinePlayer2> m_OnlinePlayers = new List<OnlinePlayer2>();
    /// <summary>
    /// Stays NotRequest until internal code calls SetSocialProvidersStatus; read publicly through
    /// SNSProvidersState.
    /// </summary>
    RequestState m_SNSProvidersState = RequestState.NotRequest;
    /// <summary>
    /// One list with two views: WritableSNSProviders lets internal code fill it, and SNSProviders
    /// exposes it as IEnumerable.
    /// </summary>
    IList<SocialNetworkProvider> _SNSProviders = new List<SocialNetworkProvider>();
    internal string SecretKey { get; set; }
    public string ID { get; set; }
    public string AnonymousID { get; set; }
    public ServiceState States { get; set; }
    public long TimeOut { get; set; }
    public IPlayer Owner { get; set; }
    public AchievementPager Achievements { get; set; }

    /// <summary>
    /// LoadPlayerInfo runs before the Achievements pager is rebuilt, so the pager's Owner ends up
    /// as the player restored from settings.
    /// </summary>
    internal OpenXGame(string SecretKey)
    {
      this.SecretKey = SecretKey;
      LoadPlayerInfo();
      if (m_CurrentPlayer == null)
      {
        this.m_CurrentPlayer = new OnlinePlayer3(this);
        this.Owner = CurrentPlayer;
      }
      this.Achievements = new AchievementPager(this);
      this.Achievements.GameID = GameID;
      this.Achievements.Owner = CurrentPlayer;
    }

    /// <summary>
    /// Rebuilds the player from the keys that SaveCache writes, including the same "AnonyoumsID"
    /// spelling, so the two must stay in step.
    /// </summary>
    void LoadPlayerInfo()
    {
      string AnonymousID = Settings.GetValue("AnonyoumsID") as String;
      string PlayerID = Settings.GetValue("PlayerID") as String;
      string AccountName = Settings.GetValue("AccountName") as String;
      string Title = Settings.GetValue("Title") as String;
      string Password = Settings.GetValue("Password") as String;
      string PhotoUrl = Settings.GetValue("PhotoUrl") as String;
      string SocialLoginSucessToken = Settings.GetValue("SocialLoginSucessToken") as String;
      PrivacyLevel Type = PrivacyLevel.Anonymous;
      // Enum.Parse throws when the "type" entry is missing (null) or not a PrivacyLevel name; the
      // match ignores case, so "normal" and "Normal" both parse.
      try
      {
        Type = (PrivacyLevel)Enum.Parse(typeof(PrivacyLevel),
                                     (Settings.GetValue("type") as String),
                                     true);
      }
      catch
      {
        // Fallback guesses the level from the account name: no stored name means Anonymous,
        // otherwise Normal.
        Type = String.IsNullOrEmpty(AccountName) ? PrivacyLevel.Anonymous : PrivacyLevel.Normal;
      }
      // Only an empty string triggers a new GUID; SaveCache stores "" when there is no anonymous
      // ID, so a saved-then-reloaded session with no ID receives a fresh one here. A null value is
      // kept as null.
      if (AnonymousID == "")
      {
        AnonymousID = Guid.NewGuid().ToString();
      }

      // Clears the session ID, so IsValid is false until something assigns a non-blank ID.
      this.ID = "";
      this.AnonymousID = AnonymousID;
      this.States = ServiceState.Start;

      this.m_CurrentPlayer = new OnlinePlayer3(this);
      this.CurrentPlayer.AccountName = AccountName;
      this.CurrentPlayer.Title = Title;
      this.CurrentPlayer.ID = PlayerID;
      // The stored password is applied through SetCryptPassword only when the new player has no
      // password yet.
      if (CurrentPlayer.Password == null)
      {
        this.CurrentPlayer.SetCryptPassword(Password);
      }
      this.CurrentPlayer.SocialLoginSucessToken = SocialLoginSucessToken;
      this.CurrentPlayer.Type = Type;
      // A blank or whitespace-only URL leaves Photo unset, which SaveCache writes back as "".
      if (PhotoUrl != null && PhotoUrl.Trim() != "")
      {
        this.m_CurrentPlayer.Photo = Service.XImageManager.GetXImage(PhotoUrl);
      }
      this.Owner = CurrentPlayer;

      this.Achievements = new AchievementPager(this);
      this.Achievements.GameID = GameID;
      this.Achievements.Owner = CurrentPlayer;
    }

    /// <summary>
    /// Nulls are written as "" so LoadPlayerInfo reads strings back; Title is written as it stands,
    /// null included. Type is saved by name and parsed again on load.
    /// </summary>
    void SaveCache()
    {
      Settings.SaveItem("AnonyoumsID", this.AnonymousID == null ? "" : this.AnonymousID);
      Settings.SaveItem("PlayerID", this.CurrentPlayer.ID == null ? "" : this.CurrentPlayer.ID);
      Settings.SaveItem("AccountName", this.CurrentPlayer.AccountName == null ? "" : this.CurrentPlayer.AccountName);
      Settings.SaveItem("Title", this.CurrentPlayer.Title);
      Settings.SaveItem("Password", this.CurrentPlayer.Password == null ? "" : this.CurrentPlayer.Password);
      Settings.SaveItem("SocialLoginSucessToken", this.CurrentPlayer.SocialLoginSucessToken == null ? "" : this.CurrentPlayer.SocialLoginSucessToken);
      // Stores the photo's URL, not the image; LoadPlayerInfo fetches the image again from this
      // URL.
      Settings.SaveItem("PhotoUrl", this.CurrentPlayer.Photo == null ? "" : this.CurrentPlayer.Photo.Url.ToString());
      Settings.SaveItem("type", this.CurrentPlayer.Type.ToString());
    }

    internal void SetSocialProvidersStatus(RequestState status)
    {
      m_SNSProvidersState = status;
    }

    /// <summary>
    /// Only "zh-CN" selects Simplified Chinese; "zh-TW", "zh-HK" and every other culture name
    /// select English.
    /// </summary>
    void SetServiceLanguageSetting()
    {
      System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentUICulture;
      string name = currentCulture.Name;
      switch (name)
      {
        case "zh-CN":
          XLiveGameManager2.LanguageSetting = Language.SimplifiedChinese;
          break;
        case "zh-TW":
        case "zh-HK":
          XLiveGameManager2.LanguageSetting = Language.English;
          break;
        default:
          XLiveGameManager2.LanguageSetting = Language.English;
          break;
      }
    }

    /// <summary>
    /// Steps run strictly in order and stop at the first failure, whose result is returned; for
    /// example, if providers succeed but the profile fails, the profile's result comes back and
    /// leaderboard identities are never requested. When every step succeeds, the session-creation
    /// result is returned.
    /// </summary>
    public IAsyncOperation<ProcessResult> OpenAsync()
    {
      return Task.Run<ProcessResult>(async () =>
      {
        SetServiceLanguageSetting();
        ProcessResult result = null;
        try
        {
          result = await ElviRix.Service.XLiveServiceManager.LoginService.CreateGameSessionAsync(this, this.SecretKey);
          if (result.ReturnValue)
          {
            // GetSocialProvidersAsync and the later calls each start their own task and check
            // IsValid, so they report GAME_SESSION_INVALID unless the session ID is non-blank by
            // this point.
            ProcessResult providers = await GetSocialProvidersAsync();
            if (providers.ReturnValue)
            {
              ProcessResult profiles = await GetProfileAsync();
              if (profiles.ReturnValue)
              {
                ProcessResult identities = await GetLeaderboardIdentityAsync();
                if (identities.ReturnValue == false)
                {
                  return identities;
                }
              }
              else
              {
                return profiles;
              }
            }
            else
            {
              return providers;
            }
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();
    }

    public IAsyncOperation<ProcessResult> CloseAsync()
    {
      // Runs synchronously on the calling thread before the task starts, so the player cache is
      // written even when the session turns out to be invalid.
      SaveCache();
      return Task.Run<ProcessResult>(async () =>
      {
        ProcessResult result = null;
        try
        {
          if (this.IsValid)
          {
            result = await ElviRix.Service.XLiveServiceManager.LoginService.CloseGameSessionAsync(this);
          }
          else
          {
            return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();
    }

    /// <summary>
    /// Asks the login service about the current session; like the other remote calls, it returns
    /// GAME_SESSION_INVALID without contacting the service when the ID is blank.
    /// </summary>
    public IAsyncOperation<ProcessResult> QueryAsync()
    {
      return Task.Run<ProcessResult>(async () =>
      {
        ProcessResult result = null;
        try
        {
          if (this.IsValid)
          {
            result = await ElviRix.Service.XLiveServiceManager.LoginService.QuerySessionAsync(this);
          }
          else
          {
            return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();
    }

    /// <summary>
    /// Setting the player also moves the Achievements owner to it, but it does not change Owner.
    /// </summary>
    public OnlinePlayer3 CurrentPlayer
    {
      get
      {
        if (m_CurrentPlayer == null)
        {
          throw new NotSupportedException("You need call Initialize method before get Current Player.");
        }
        return m_CurrentPlayer;
      }
      set
      {
        m_CurrentPlayer = value;
        if (this.Achievements != null)
        {
          this.Achievements.Owner = value;
        }
      }
    }

    public string GameID { get; set; }

    public GameProfile Profile { get; set; }

    /// <summary>
    /// Wraps the game service's leaderboard-identity request with the usual validity check and
    /// exception-to-result conversion; OpenAsync calls it as the last step.
    /// </summary>
    public IAsyncOperation<ProcessResult> GetLeaderboardIdentityAsync()
    {
      return Task.Run<ProcessResult>(async () =>
      {
        ProcessResult result = null;
        try
        {
          if (this.IsValid)
          {
            result = await ElviRix.Service.XLiveServiceManager.GameService.GetLeaderboardIdentityAsync(this);
          }
          else
          {
            return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();
    }

    /// <summary>
    /// Same pattern as the other requests, against the game service's online-player call.
    /// </summary>
    public IAsyncOperation<ProcessResult> GetOnlinePlayersAsync()
    {
      return Task.Run<ProcessResult>(async () =>
      {
        ProcessResult result = null;
        try
        {
          if (this.IsValid)
          {
            result = await ElviRix.Service.XLiveServiceManager.GameService.GetOnlinePlayerAsync(this);
          }
          else
          {
            return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();
    }

    /// <summary>
    /// Second step of OpenAsync; a failure here stops the chain before the profile is fetched.
    /// </summary>
    public IAsyncOperation<ProcessResult> GetSocialProvidersAsync()
    {
      return Task.Run<ProcessResult>(async () =>
      {
        ProcessResult result = null;
        try
        {
          if (this.IsValid)
          {
            result = await ElviRix.Service.XLiveServiceManager.SocialService.GetSocialProvidersAsync(this);
          }
          else
          {
            return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();

    }

    /// <summary>
    /// Third step of OpenAsync, between the social providers and the leaderboard identities.
    /// </summary>
    public IAsyncOperation<ProcessResult> GetProfileAsync()
    {
      return Task.Run<ProcessResult>(async () =>
      {
        ProcessResult result = null;
        try
        {
          if (this.IsValid)
          {
            result = await ElviRix.Service.XLiveServiceManager.GameService.GetProfileAsync(this);
          }
          else
          {
            return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
          }
        }
        catch (Exception e)
        {
          result = new ProcessResult();
          result.ErrorCode = e.HResult;
          result.ErrorMessage = e.Message;
          result.InnerException = e;
        }
        return result;
      }).AsAsyncOperation();
    }

    /// <summary>
    /// Whitespace-only IDs count as invalid because the ID is trimmed before the comparison.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return this.ID != null && this.ID.Trim() != "";
      }
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made through it are seen by this session.
    /// </summary>
    public IList<LeaderboardIdentity> LeaderboardProfiles
    {
      get
      {
        return this.m_LeaderboardProfiles;
      }
    }

    public IList<OnlinePlayer2> OnlinePlayers
    {
      get
      {
        return m_OnlinePlayers;
      }
    }

    public RequestState SNSProvidersState
    {
      get
      {
        return m_SNSProvidersState;
      }
    }

    internal IList<SocialNetworkProvider> WritableSNSProviders
    {
      get
      {
        return _SNSProviders;
      }
    }

    /// <summary>
    /// AsEnumerable hands back the same list under the IEnumerable type, so public callers get no
    /// Add or Remove.
    /// </summary>
    public IEnumerable<SocialNetworkProvider> SNSProviders
    {
      get
      {
        return _SNSProviders.AsEnumerable();
      }
    }
  }
}
