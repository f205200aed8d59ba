/*
 * Sends six game commands and reads their XML replies. Each public async method checks its
 * argument, fills an XLiveTransport with a command name and text parameters, and awaits
 * BeginRequestAsync. The constructor pairs the same command names with private parsers, each of
 * which takes the transport and the reply. The request object is stored in xt.Sender and read back
 * through Transport.Sender, so each parser writes into that object. The exception is categories,
 * which go into the static GameSearch2.GameCategories. Each parser walks the reply with a
 * forward-only XmlReader, stops at the first Error element or rejected entry, and turns exceptions
 * raised while reading into a ProcessResult instead of throwing.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using System.IO;

namespace ElviRix.Service
{
    /// <summary>
    /// Game
    /// </summary>
    class GameService : XLiveService
    {
        /// <summary>
        /// The six names registered here are the same strings the request methods assign to
        /// xt.Command, each paired with the parser for its reply; keep both sides identical when
        /// renaming a command.
        /// </summary>
        protected internal GameService()
        {
            RegisterCommand("Game.GetList", ParseGameGetList);
            RegisterCommand("Game.GetProfile", ParseGameGetProfile);
            RegisterCommand("Game.GetLeaderboards", ParseGameGetLeaderboards);
            RegisterCommand("Game.GetAchievements", ParseGameGetAchievements);
            RegisterCommand("Game.GetOnlinePlayer", ParseGameGetOnlinePlayer);
            RegisterCommand("Game.GetCategory", ParseGameGetCategory);
        }

        /// <summary>
        /// 获取游戏列表
        /// </summary>
        public async Task<ProcessResult> GetListAsync(GameSearch2 search)
        {
            // Passes empty category, sort and tag, which the full overload treats as absent, so no
            // Category, Sort or Tag parameter is sent; scope then becomes GameScope.All and
            // publish status Published.
            return await GetListAsync(search, "", "", "");
        }

        /// <summary>
        /// 搜索游戏
        /// </summary>
        /// <param name="CategoryID">根据指定游戏分类查询</param>
        /// <param name="Sort">排序 (HotNew:下载最多,Rating:评分最高, New:新游上架)</param>
        /// <param name="Tag">根据指定标签查询</param>
        public async Task<ProcessResult> GetListAsync(GameSearch2 search, string CategoryID, string Sort, string Tag)
        {
            // Fixes the scope to GameScope.All, which adds no Type parameter, and asks for
            // published games only.
            return await GetListAsync(search, GameScope.All, CategoryID, Sort, Tag, PublishStatus2.Published);
        }

        /// <summary>
        /// 搜索游戏
        /// </summary>
        /// <param name="search">搜索参数</param>
        /// <param name="type">GameScope.All:默认值，GameScope.App应用或GameScope.Game游戏</param>
        /// <param name="CategoryID">根据指定游戏分类查询</param>
        /// <param name="Sort">排序 (HotNew:下载最多,Rating:评分最高, New:新游上架)</param>
        /// <param name="Tag">根据指定标签查询</param>
        public async Task<ProcessResult> GetListAsync(GameSearch2 search, GameScope type, string CategoryID, string Sort, string Tag)
        {
            // Same as the four-text overload but keeps the caller's scope; publish status is still
            // fixed to Published.
            return await GetListAsync(search, type, CategoryID, Sort, Tag, PublishStatus2.Published);
        }

        /// <summary>
        /// 搜索游戏
        /// </summary>
        /// <param name="search">搜索参数</param>
        /// <param name="type">GameScope.All:默认值，GameScope.App应用或GameScope.Game游戏</param>
        /// <param name="CategoryID">根据指定游戏分类查询</param>
        /// <param name="Sort">排序 (HotNew:下载最多,Rating:评分最高, New:新游上架)</param>
        /// <param name="Tag">根据指定标签查询</param>
        public async Task<ProcessResult> GetListAsync(GameSearch2 search, GameScope type, string CategoryID, 
            string Sort, string Tag, PublishStatus2 publish)
        {
            // The checks run before any transport exists, so bad input throws at once instead of
            // coming back as a ProcessResult. A null search or Session, or a GameID that is null,
            // empty or only spaces, raises NullReferenceException.
            if (null == search || null == search.Session)
            {
                throw new NullReferenceException("Game Session can not be null");
            }

            if (null == search.Session.GameID || search.Session.GameID.Trim() == "")
            {
                throw new NullReferenceException("Game ID can not be null");
            }

            // Only negative values are rejected; zero passes and is sent as "0".
            if (search.Offset < 0)
                throw new ArgumentException("Offset must be greater than 0");

            if (search.Size < 0)
                throw new ArgumentException("Size must be greater than 0");

            // Parameters are name and text pairs. Sender carries search through to
            // ParseGameGetList, which fills search.GameList from the reply.
            var xt = XLiveTransport.Create(this);
            xt.Sender = search;
            xt.Command = "Game.GetList";
            xt.Parameters.Add("OS", "Windows 8");
            xt.Parameters.Add("Game_ID", search.Session.GameID);
            // GameScope.All, and any value other than App or Game, adds no Type parameter at all.
            switch (type)
            {
                case GameScope.App:
                    xt.Parameters.Add("Type", "App");
                    break;
                case GameScope.Game:
                    xt.Parameters.Add("Type", "Game");
                    break;
            }
            // Each filter is sent only when it holds non-space text, and it is sent untrimmed:
            // Sort " New" goes out as " New", while "  " or null leaves Sort out.
            if (null != CategoryID && CategoryID.Trim() != "")
            {
                xt.Parameters.Add("Category", CategoryID);
            }
            if (null != Sort && Sort.Trim() != "")
            {
                xt.Parameters.Add("Sort", Sort);
            }
            if (null != Tag && Tag.Trim() != "")
            {
                xt.Parameters.Add("Tag", Tag);
            }

            // Each of the three listed statuses maps to its own name; a value outside them sends
            // no PublishStatus.
            switch (publish)
            {
                case PublishStatus2.Published: 
                    xt.Parameters.Add("PublishStatus", "Published");
                    break;
                case PublishStatus2.Unpublished:
                    xt.Parameters.Add("PublishStatus", "Unpublished");
                    break;
                case PublishStatus2.All:
                    xt.Parameters.Add("PublishStatus", "All");
                    break;
            }
            // Offset and Size go last as decimal text; for example Offset 20 and Size 10 become
            // "20" and "10".
            xt.Parameters.Add("Offset", search.Offset.ToString());
            xt.Parameters.Add("Size", search.Size.ToString());
            xt.IsSecureTransport = false;
            xt.IsEncrypt = false;
            // The caller gets the ProcessResult of the request; the games read from the reply are
            // found in search.GameList.
            return await xt.BeginRequestAsync();
        }

        /// <summary>
        /// 获取当前游戏内容
        /// </summary>
        public async Task<ProcessResult> GetProfileAsync(IGame session)
        {
            // Same null and blank checks as GetListAsync, applied to the IGame itself and its
            // GameID.
            if (null == session)
            {
                throw new NullReferenceException("Game Session can not be null");
            }

            if (null == session.GameID || session.GameID.Trim() == "")
            {
                throw new NullReferenceException("Game ID can not be null");
            }
            
            // session becomes Transport.Sender, which ParseGameGetProfile casts back to IGame to
            // store the parsed GameProfile in its Profile.
            var xt = XLiveTransport.Create(this);
            xt.Sender = session;
            xt.Command = "Game.GetProfile";
            xt.Parameters.Add("Game_ID", session.GameID);
            xt.IsSecureTransport = false;    // 这个命令服务端不支持Https
            xt.IsEncrypt = false;
            return await xt.BeginRequestAsync();
        }

        /// <summary>
        /// 获取排行榜
        /// </summary>
        public async Task<ProcessResult> GetLeaderboardIdentityAsync(OpenXGame session)
        {
            // Leaderboards are keyed by the session ID, not by GameID, so session.ID must be
            // non-blank.
            if (null == session)
            {
                throw new NullReferenceException("Game Session can not be null");
            }

            if (null == session.ID || session.ID.Trim() == "")
            {
                throw new NullReferenceException("Game Session ID can not be null");
            }

            // ParseGameGetLeaderboards rebuilds session.LeaderboardProfiles from the reply. This
            // is the only request here that sets IsSecureTransport to true.
            var xt = XLiveTransport.Create(this);
            xt.Sender = session;
            xt.Command = "Game.GetLeaderboards";
            xt.Parameters.Add("Game_Session", session.ID);
            xt.IsSecureTransport = true;    // 防止篡改
            xt.IsEncrypt = false;
            return await xt.BeginRequestAsync();
        }

        /// <summary>
        /// 获取指定游戏的所有成就
        /// </summary>
        public async Task<ProcessResult> GetAchievementsAsync(AchievementPager achievement)
        {
            // Passes no game ID and no player, so the full overload omits Game_ID and sends the
            // session's AnonymousID as Player_ID.
            return await GetAchievementsAsync(achievement, "", null);
        }

        /// <summary>
        /// 获取指定的游戏中指定玩家成就信息(包括自己)
        /// </summary>
        /// <param name="GameId">指定的游戏ID</param>
        /// <param name="player">指定的玩家</param>
        public async Task<ProcessResult> GetAchievementsAsync(AchievementPager achievement, string GameId, IPlayer player)
        {
            // Session and its ID must be set, and Offset and Size follow the same non-negative
            // rule as GetListAsync; all of this throws before any request is made.
            if (null == achievement || null == achievement.Session)
            {
                throw new NullReferenceException("Game Session can not be null");
            }

            if (null == achievement.Session.ID || achievement.Session.ID.Trim() == "")
            {
                throw new NullReferenceException("Game Session ID can not be null");
            }

            if (achievement.Offset < 0)
                throw new ArgumentException("Offset must be greater than 0");

            if (achievement.Size < 0)
                throw new ArgumentException("Size must be greater than 0");

            var xt = XLiveTransport.Create(this);
            xt.Sender = achievement;
            xt.Command = "Game.GetAchievements";
            xt.Parameters.Add("Game_Session", achievement.Session.ID);
            // Game_ID is sent only for non-blank text, and is sent untrimmed.
            if (GameId != null && GameId.Trim() != "")
            {
                xt.Parameters.Add("Game_ID", GameId);
            }
            // A player counts only with a non-blank ID; otherwise Player_ID falls back to the
            // session's AnonymousID. For example, a null player and a player whose ID is " " both
            // send AnonymousID.
            if (null != player && null != player.ID && player.ID.Trim() != "")
            {
                xt.Parameters.Add("Player_ID", player.ID);
            }
            else
            {
                xt.Parameters.Add("Player_ID", achievement.Session.AnonymousID);
            }

            xt.Parameters.Add("Offset", achievement.Offset.ToString());
            xt.Parameters.Add("Size", achievement.Size.ToString());
            xt.IsSecureTransport = false;
            xt.IsEncrypt = false;
            return await xt.BeginRequestAsync();
        }

        /// <summary>
        /// 获取当前玩家的朋友在线状态
        /// </summary>
        public async Task<ProcessResult> GetOnlinePlayerAsync(OpenXGame session)
        {
            // Checks mirror GetLeaderboardIdentityAsync; ParseGameGetOnlinePlayer fills
            // session.OnlinePlayers from the reply.
            if (null == session)
            {
                throw new NullReferenceException("Game Session can not be null");
            }

            if (null == session.ID || session.ID.Trim() == "")
            {
                throw new NullReferenceException("Game Session ID can not be null");
            }

            var xt = XLiveTransport.Create(this);
            xt.Sender = session;
            xt.Command = "Game.GetOnlinePlayer";
            xt.Parameters.Add("Game_Session", session.ID);
            xt.IsSecureTransport = false;
            xt.IsEncrypt = false;
            return await xt.BeginRequestAsync();
        }


        /// <summary>
        /// 获取游戏分类
        /// </summary>
        public async Task<ProcessResult> GetGameCategoriesAsync(GameSearch2 search)
        {
            // search and search.Session are dereferenced directly here, so both must be non-null.
            // Sender is set, but the parser writes to the static GameSearch2.GameCategories and
            // not to search, and IsSecureTransport and IsEncrypt keep whatever values
            // XLiveTransport.Create gave them.
            var xt = XLiveTransport.Create(this);
            xt.Sender = search;
            xt.Command = "Game.GetCategory";
            xt.Parameters.Add("Game_Session", search.Session.ID);
            return await xt.BeginRequestAsync();
        }


        /// <summary>
        /// 解析游戏在线状态
        /// </summary>
        private ProcessResult ParseGameGetOnlinePlayer(XLiveTransport Transport, object Target)
        {
            // hr starts as a fresh ProcessResult and is replaced by an error result on any
            // failure; every goto End leads to the single return. Target must be the reply text: a
            // null or non-string value gives EmptyResponseData.
            ProcessResult hr = new ProcessResult();
            string response = Target as string;
            if (null == response)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyResponseData);
                goto End;
            }

            // Sender must be the OpenXGame passed to GetOnlinePlayerAsync, since the players are
            // stored in its OnlinePlayers.
            OpenXGame session = Transport.Sender as OpenXGame;
            if (null == session)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_NullSender);
                goto End;
            }

            StringReader sr = new StringReader(response);
            XmlReader reader = XmlReader.Create(sr);

            try
            {
                // Only element nodes are inspected, in document order and at any depth; text, end
                // tags and other nodes are skipped.
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    // An Error element anywhere stops the parse; ErrorHandle gets hr and the
                    // reader positioned on that element. Players added before it stay in the list.
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(hr, reader);
                        goto End;
                    }
                    else if (reader.Name == "Players")
                    {
                        // The list is cleared only when a Players element appears; a reply with
                        // Player elements but no Players element appends to whatever the list
                        // already held.
                        session.OnlinePlayers.Clear();
                    }
                    else if (reader.Name == "Player")
                    {
                        string PlayerId = reader.GetAttribute("ID");
                        string Account = reader.GetAttribute("Account");
                        string Title = reader.GetAttribute("Title");
                        string OnlineState = reader.GetAttribute("OnlineState");
                        string PhotoUrl = reader.GetAttribute("PhotoUrl");
                        // ID and Account must both be non-blank. The first bad Player ends the
                        // parse and is left out, while earlier players remain in the list.
                        if (null == PlayerId || PlayerId.Trim() == "")
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_InvalidPlayerID);
                            goto End;
                        }
                        else if (null == Account || Account.Trim() == "")
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_InvalidPlayerAccount);
                            goto End;
                        }
                        OnlinePlayer2 player = new OnlinePlayer2(PlayerId, Account);
                        player.Title = Title;

                        // Convert.ToInt32 turns a missing attribute (null) into 0, non-numeric
                        // text into FormatException (BadXLiveResponseDataFormat) and a number
                        // beyond int range into OverflowException, which reaches the general catch
                        // as UnknowError. Example: "3" passes, "5" gives InvalidOnlineState.
                        int iOnlineState = Convert.ToInt32(OnlineState);
                        if (iOnlineState < 0 || iOnlineState > 4)
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_InvalidOnlineState);
                            goto End;
                        }

                        if (null != PhotoUrl && PhotoUrl.Trim() != "")
                        {
                            player.Photo = XImageManager.GetXImage(PhotoUrl);
                        }
                        // The cast happens only after the 0 to 4 range check, so OnlineStates
                        // holds one of those five values.
                        player.OnlineStates = (PresenceStatus)iOnlineState;

                        string FollowStates = reader.GetAttribute("FollowStates");
                        // FollowStates gets the same conversion with 0 to 3 allowed; a missing
                        // attribute becomes 0 and passes.
                        int iFollowState = Convert.ToInt32(FollowStates);
                        if (iFollowState < 0 || iFollowState > 3)
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_InvalidFollowState);
                            goto End;
                        }
                        player.FollowState = (InternalFollowState)iFollowState;

                        // The player is added only after every check passed, so a rejected entry
                        // never appears half filled.
                        session.OnlinePlayers.Add(player);
                    }
                }
            }
            catch (System.Xml.XmlException xe)
            {
                // Malformed reply text raises XmlException; its message and the exception itself
                // are copied into the result so the caller can see the cause.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_ResponseDataFormatError);
                hr.ErrorMessage = xe.Message;
                hr.InnerException = xe;
            }
            catch (System.FormatException fe)
            {
                // FormatException comes from the Convert.ToInt32 calls above on non-numeric state
                // text.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_BadXLiveResponseDataFormat);
                hr.ErrorMessage = fe.Message;
                hr.InnerException = fe;
            }
            catch (Exception e)
            {
                // Any other exception, such as OverflowException from an oversized number, becomes
                // UnknowError with the same message and exception copied in.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknowError);
                hr.ErrorMessage = e.Message;
                hr.InnerException = e;
            }
        End:
            return hr;
        }

        /// <summary>
        /// 解析成就
        /// </summary>
        private ProcessResult ParseGameGetAchievements(XLiveTransport Transport, object Target)
        {
            ProcessResult hr = new ProcessResult();
            string response = Target as string;
            if (null == response)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyResponseData);
                goto End;
            }

            // Sender must be the AchievementPager passed to GetAchievementsAsync; its Achievements
            // list receives the items.
            AchievementPager Achievement = Transport.Sender as AchievementPager;
            if (null == Achievement)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_NullSender);
                goto End;
            }

            StringReader sr = new StringReader(response);
            XmlReader reader = XmlReader.Create(sr);

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(hr, reader);
                        goto End;
                    }
                    else if (reader.Name == "Achievements")
                    {
                        // Cleared only on an Achievements element, as with Players above; an Error
                        // or bad value later in the reply leaves the items read so far.
                        Achievement.Achievements.Clear();
                    }
                    else if (reader.Name == "Achievement")
                    {
                        string ID = reader.GetAttribute("ID");
                        string title = reader.GetAttribute("Title");
                        string description = reader.GetAttribute("Description");
                        string sIsSecret = reader.GetAttribute("IsSecret");
                        // Each flag is true only for the text "true" in any letter case; a missing
                        // attribute or another value such as "1" gives false.
                        bool IsSecret = (null != sIsSecret && sIsSecret.ToLower() == "true");
                        string sIsEarned = reader.GetAttribute("IsEarned");
                        bool IsEarned = (null != sIsEarned && sIsEarned.ToLower() == "true");
                        string imageUrl = reader.GetAttribute("ImageUrl");
                        // Point must be an integer or absent: absent becomes 0, and non-numeric
                        // text raises FormatException, ending the parse as
                        // BadXLiveResponseDataFormat.
                        int Score = Convert.ToInt32(reader.GetAttribute("Point"));

                        AchievementItem item = new AchievementItem(ID, title, description, Score);
                        if (null != imageUrl && imageUrl.Trim() != "")
                        {
                            // The image is requested only for non-blank ImageUrl; otherwise Image
                            // keeps the AchievementItem default.
                            item.Image = XImageManager.GetXImage(imageUrl);
                        }

                        item.IsEarned = IsEarned;
                        item.IsSecret = IsSecret;

                        // EarnedOnline, GameScore and EarnedDateTime are read only for earned
                        // items; for unearned ones IsOnline, Score and Time keep whatever
                        // AchievementItem gives them.
                        if (item.IsEarned)
                        {
                            string sIsOnline = reader.GetAttribute("EarnedOnline");

                            bool IsOnline = (null != sIsOnline && sIsOnline.Trim() != "" && sIsOnline.ToLower() == "true");
                            string score = reader.GetAttribute("GameScore");
                            string EarnedTime = reader.GetAttribute("EarnedDateTime");

                            item.IsOnline = IsOnline;
                            // GameScore is stored as the raw attribute text, which is null when
                            // the attribute is missing.
                            item.Score = score;
                            if (null != EarnedTime && EarnedTime.Trim() != "")
                            {
                                // The date is parsed with the en-us culture. Text that cannot be
                                // parsed raises FormatException and ends the whole parse.
                                item.Time = Convert.ToDateTime(EarnedTime, new System.Globalization.CultureInfo("en-us"));
                            }
                        }

                        // An item is appended only after all its conversions succeeded, so a
                        // failing one is never in the list.
                        Achievement.Achievements.Add(item);
                    }
                }
            }
            catch (System.Xml.XmlException xe)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_ResponseDataFormatError);
                hr.ErrorMessage = xe.Message;
                hr.InnerException = xe;
            }
            catch (System.FormatException fe)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_BadXLiveResponseDataFormat);
                hr.ErrorMessage = fe.Message;
                hr.InnerException = fe;
            }
            catch (Exception e)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknowError);
                hr.ErrorMessage = e.Message;
                hr.InnerException = e;
            }
        End:
            return hr;
        }

        /// <summary>
        /// 解析排行榜
        /// </summary>
        private ProcessResult ParseGameGetLeaderboards(XLiveTransport Transport, object Target)
        {
            ProcessResult hr = new ProcessResult();
            string response = Target as string;
            if (null == response)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyResponseData);
                goto End;
            }

            // Sender must be the OpenXGame passed to GetLeaderboardIdentityAsync.
            OpenXGame session = Transport.Sender as OpenXGame;
            if (null == session)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_NullSender);
                goto End;
            }

            StringReader sr = new StringReader(response);
            XmlReader reader = XmlReader.Create(sr);

            // The list is cleared before parsing starts, so an Error reply, a rejected entry or an
            // exception leaves it empty or holding only the entries read before the failure.
            session.LeaderboardProfiles.Clear();
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(hr, reader);
                        goto End;
                    }
                    else if (reader.Name == "Leaderboard")
                    {
                        string ID = reader.GetAttribute("ID");
                        string Title = reader.GetAttribute("Title");
                        string DataType = reader.GetAttribute("DataType");
                        // ID and Title must both be non-blank; either one failing ends the parse
                        // with InvalidLeaderboardID.
                        if (null == ID || ID.Trim() == "" || null == Title || Title.Trim() == "")
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_InvalidLeaderboardID);
                            goto End;
                        }
                        if (null == DataType || DataType.Trim() == "")
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyLeaderboardDataType); 
                            goto End;
                        }

                        ValueKind dt;
                        // Surrounding spaces are ignored but the match is case-sensitive: " Float
                        // " gives ValueKind.Float, while "int" ends the parse with
                        // UnknownLeaderboardDataType.
                        switch (DataType.Trim())
                        {
                            case "Int":
                                dt = ValueKind.Int;
                                break;
                            case "Float":
                                dt = ValueKind.Float;
                                break;
                            case "DateTime":
                                dt = ValueKind.DateTime;
                                break;
                            default:
                                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknownLeaderboardDataType);
                                goto End;
                        }

                        // Valid Leaderboard elements are appended in reply order, wherever they
                        // sit in the document.
                        session.LeaderboardProfiles.Add(LeaderboardIdentity.Create(ID, Title, dt));
                    }
                }
            }
            catch (System.Xml.XmlException xe)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_ResponseDataFormatError);
                hr.ErrorMessage = xe.Message;
                hr.InnerException = xe;
            }
            catch (Exception e)
            {
                // Everything other than malformed XML lands here as UnknowError; this parser
                // converts no numbers, so it has no separate FormatException case.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknowError);
                hr.ErrorMessage = e.Message;
                hr.InnerException = e;
            }
        End:
            return hr;
        }

        /// <summary>
        /// 解析GameGetProfile
        /// </summary>
        private ProcessResult ParseGameGetProfile(XLiveTransport Transport, object Target)
        {
            ProcessResult hr = new ProcessResult();
            string response = Target as string;
            if (null == response)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyResponseData);
                goto End;
            }

            // Sender must be the IGame passed to GetProfileAsync; the profile is stored on it only
            // after the loop.
            IGame Sender = Transport.Sender as IGame;
            if (null == Sender)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_NullSender);
                goto End;
            }

            // Every '&' is removed before parsing, so the reader never meets an entity or a bare
            // ampersand; text such as "A & B" reaches the profile as "A  B".
            response = response.Replace("&", "");

            StringReader sr = new StringReader(response);
            XmlReader reader = XmlReader.Create(sr);
            // item stays null until a Game element is read; the child elements after it fill that
            // object.
            GameProfile item = null;

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(hr, reader);
                        goto End;
                    }
                    else if (reader.Name == "Game")
                    {
                        // Each Game element starts a new profile, so with several Game elements
                        // only the last one is kept.
                        item = new GameProfile();
                    }
                    else if (reader.Name == "ID")
                    {
                        // ReadStartElement moves past the start tag and ReadContentAsString reads
                        // the element's text, leaving the reader on the end tag for the next Read.
                        // A child such as ID read before any Game element finds item null, and the
                        // NullReferenceException ends the parse as UnknowError.
                        reader.ReadStartElement();
                        item.ID = reader.ReadContentAsString();
                    }
                    else if (reader.Name == "Name")
                    {
                        reader.ReadStartElement();
                        item.Name = reader.ReadContentAsString();
                    }
                    else if (reader.Name == "Description")
                    {
                        // Blank text is skipped, so the field keeps its GameProfile default; the
                        // same rule holds for the text fields below.
                        reader.ReadStartElement();
                        string Description = reader.ReadContentAsString();
                        if (null != Description && Description.Trim() != "")
                        {
                            item.Description = Description;
                        }
                    }
                    else if (reader.Name == "Developer")
                    {
                        // The ID attribute is taken before ReadStartElement because attributes can
                        // only be read while the reader is on the start tag; it is stored as
                        // Email.
                        string email = reader.GetAttribute("ID");
                        if (null != email && email.Trim() != "")
                        {
                            item.Email = email;
                        }
                        reader.ReadStartElement();
                        string Developer = reader.ReadContentAsString();
                        if (null != Developer && Developer.Trim() != "")
                        {
                            item.Developer = Developer;
                        }
                    }
                    else if (reader.Name == "Price")
                    {
                        reader.ReadStartElement();
                        string Price = reader.ReadContentAsString();
                        if (null != Price && Price.Trim() != "")
                        {
                            // Convert.ToSingle uses the current culture, so "1.99" parses as 1.99
                            // where the decimal separator is a dot. Text it cannot parse raises
                            // FormatException and ends the parse as BadXLiveResponseDataFormat.
                            item.Price = Convert.ToSingle(Price);
                        }
                    }
                    else if (reader.Name == "Category")
                    {
                        // A NotSupportedException while reading Category is swallowed: Category
                        // stays empty, nothing is stored and parsing continues with the next node.
                        string Category = "";
                        try
                        {
                            reader.ReadStartElement();
                            Category = reader.ReadContentAsString();
                        }
                        catch (System.NotSupportedException) { }
                        if (null != Category && Category.Trim() != "")
                        {
                            item.Category = Category;
                        }
                    }
                    else if (reader.Name == "Released")
                    {
                        reader.ReadStartElement();
                        string Released = reader.ReadContentAsString();
                        if (null != Released && Released.Trim() != "")
                        {
                            item.Released = Released;
                        }
                    }
                    else if (reader.Name == "SupportDevices")
                    {
                        reader.ReadStartElement();
                        string SupportDevices = reader.ReadContentAsString();
                        if (null != SupportDevices && SupportDevices.Trim() != "")
                        {
                            item.SupportDevices = SupportDevices;
                        }
                    }
                    else if (reader.Name == "GameRating")
                    {
                    }
                    else if (reader.Name == "ElviRixFeature")
                    {
                        // 忽略该信息
                    }
                    else if (reader.Name == "URL")
                    {
                        reader.ReadStartElement();
                        string URL = reader.ReadContentAsString();
                        if (null != URL && URL.Trim() != "")
                        {
                            item.URL = URL;
                        }
                    }
                    else if (reader.Name == "ImageURL")
                    {
                        reader.ReadStartElement();
                        string ImageURL = reader.ReadContentAsString();
                        if (null != ImageURL && ImageURL.Trim() != "")
                        {
                            // The image is fetched through XImageManager only for non-blank text.
                            item.Image = XImageManager.GetXImage(ImageURL);
                        }
                    }
                    else if (reader.Name == "UserRating")
                    {
                    }
                    else if (reader.Name == "Tag")
                    {
                        reader.ReadStartElement();
                        string Tag = reader.ReadContentAsString();
                        if (null != Tag && Tag.Trim() != "")
                        {
                            item.Tag = Tag;
                        }
                    }
                    else if (reader.Name == "DownloadNumber")
                    {
                        reader.ReadStartElement();
                        string DownloadNumber = reader.ReadContentAsString();
                        if (null != DownloadNumber && DownloadNumber.Trim() != "")
                        {
                            // Counts use Convert.ToInt32: "1200" becomes 1200, non-numeric text
                            // gives BadXLiveResponseDataFormat and a value beyond int range gives
                            // UnknowError; the same holds for OnlineNumber and TotalNumber.
                            item.DownloadNumber = Convert.ToInt32(DownloadNumber);
                        }
                    }
                    else if (reader.Name == "OnlineNumber")
                    {
                        reader.ReadStartElement();
                        string OnlineNumber = reader.ReadContentAsString();
                        if (null != OnlineNumber && OnlineNumber.Trim() != "")
                        {
                            item.OnlineNumber = Convert.ToInt32(OnlineNumber);
                        }
                    }
                    else if (reader.Name == "TotalNumber")
                    {
                        reader.ReadStartElement();
                        string TotalNumber = reader.ReadContentAsString();
                        if (null != TotalNumber && TotalNumber.Trim() != "")
                        {
                            item.TotalNumber = Convert.ToInt32(TotalNumber);
                        }
                    }
                    else if (reader.Name == "MarketplaceID")
                    {
                        reader.ReadStartElement();
                        string MarketplaceId = reader.ReadContentAsString();
                        if (null != MarketplaceId && MarketplaceId.Trim() != "")
                        {
                            item.MarketplaceId = MarketplaceId;
                        }
                    }
                }
            }
            catch (System.Xml.XmlException xe)
            {
                // Any of the three catches leaves item as filled so far, and the check after them
                // still stores it.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_ResponseDataFormatError);
                hr.ErrorMessage = xe.Message;
                hr.InnerException = xe;
            }
            catch (System.FormatException fe)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_BadXLiveResponseDataFormat);
                hr.ErrorMessage = fe.Message;
                hr.InnerException = fe;
            }
            catch (Exception e)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknowError);
                hr.ErrorMessage = e.Message;
                hr.InnerException = e;
            }

            // The profile is stored even after a caught exception, so Profile can be partly filled
            // while hr reports an error. An Error element jumps past this and leaves Profile
            // unchanged, as does a reply with no Game element.
            if (null != item)
            {
                Sender.Profile = item;

            }
        End:
            return hr;
        }

        /// <summary>
        /// 解析 GameList
        /// </summary>
        private ProcessResult ParseGameGetList(XLiveTransport Transport, object Target)
        {
            ProcessResult hr = new ProcessResult();
            string response = Target as string;
            if (null == response)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyResponseData);
                goto End;
            }

            // Sender must be the GameSearch2 passed to GetListAsync; its GameList receives the
            // games.
            GameSearch2 Sender = Transport.Sender as GameSearch2;
            if (null == Sender)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_NullSender);
                goto End;
            }

            // Ampersands are stripped as in ParseGameGetProfile, so names and descriptions arrive
            // without them.
            response = response.Replace("&", "");

            StringReader sr = new StringReader(response);
            XmlReader reader = XmlReader.Create(sr);

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(hr, reader);
                        goto End;
                    }
                    else if (reader.Name == "Game")
                    {
                        // The list is cleared when a Game element appears, dropping entries from
                        // an earlier page; Item elements seen before any Game element are appended
                        // to the old list.
                        Sender.GameList.Clear();
                    }
                    else if (reader.Name == "Item")
                    {
                        string GameID = reader.GetAttribute("ID");
                        string Name = reader.GetAttribute("Name");
                        string Description = reader.GetAttribute("Description");
                        string Developer = reader.GetAttribute("Developer");
                        string MarketplaceId = reader.GetAttribute("MarketplaceId");
                        string Price = reader.GetAttribute("Price");
                        string Category = reader.GetAttribute("Category");
                        string Rank = reader.GetAttribute("Rank");
                        string Photo = reader.GetAttribute("PhotoUrl");
                        // ID and Name are required; the first Item missing either ends the parse
                        // with InvalidGameItem and keeps the items already added.
                        if (null == GameID || GameID.Trim() == "" || null == Name || Name.Trim() == "")
                        {
                            hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_InvalidGameItem);
                            goto End;
                        }
                        else
                        {
                            MyGame2 gm = new MyGame2();
                            gm.GameID = GameID;
                            gm.Name = Name;
                            gm.Description = Description;
                            // 5.0 is the rating left when Rank cannot be converted.
                            gm.UserRating = 5.0f;
                            gm.Developer = Developer;
                            // Price stays as the attribute text, which is null when missing.
                            gm.Price = Price;
                            gm.MarketplaceId = MarketplaceId;
                            try
                            {
                                // Any conversion error is swallowed, so a bad Rank keeps 5.0, but
                                // a missing Rank is null, which Convert.ToSingle turns into 0.
                                // Example: Rank "abc" gives 5.0, no Rank gives 0, and "4" gives 4.
                                gm.UserRating = Convert.ToSingle(Rank);
                            }
                            catch (Exception) { }
                            if (null != Photo && Photo.Trim() != "")
                            {
                                gm.Image = XImageManager.GetXImage(Photo);
                            }

                            Sender.GameList.Add(gm);
                        }
                    }
                }
            }
            catch (System.Xml.XmlException xe)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_ResponseDataFormatError);
                hr.ErrorMessage = xe.Message;
                hr.InnerException = xe;
            }
            catch (Exception e)
            {
                // No FormatException case is needed here because the only number conversion is
                // guarded above; anything else becomes UnknowError.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknowError);
                hr.ErrorMessage = e.Message;
                hr.InnerException = e;
            }
        End:
            return hr;
        }

        /// <summary>
        /// 解析游戏分类
        /// </summary>
        private ProcessResult ParseGameGetCategory(XLiveTransport Transport, object Target)
        {
            ProcessResult hr = new ProcessResult();
            string response = Target as string;
            if (null == response)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_EmptyResponseData);
                goto End;
            }

            // The categories are collected first and replace the shared list only when the whole
            // reply was read, so an Error reply leaves the earlier list in place.
            var categories = new System.Collections.Generic.List<GameCategory2>();
            StringReader sr = new StringReader(response);
            XmlReader reader = XmlReader.Create(sr);

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == "Error")
                    {
                        ErrorHandle(hr, reader);
                        goto End;
                    }
                    else if (reader.Name == "Category")
                    {
                        // Category elements are taken at any depth with no checks; a missing ID or
                        // Name attribute leaves that property null.
                        GameCategory2 category = new GameCategory2();
                        category.ID = reader.GetAttribute("ID");
                        category.Name = reader.GetAttribute("Name");
                        categories.Add(category);
                    }
                }
                // The static collection is replaced under a lock on itself, so code that also
                // locks it never sees a half-filled list. A reply with no Category elements and no
                // Error clears it.
                lock (GameSearch2.GameCategories)
                {
                    GameSearch2.GameCategories.Clear();
                    foreach (GameCategory2 category in categories)
                    {
                        GameSearch2.GameCategories.Add(category);
                    }
                }
            }
            catch (System.Xml.XmlException xe)
            {
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_ResponseDataFormatError);
                hr.ErrorMessage = xe.Message;
                hr.InnerException = xe;
            }
            catch (Exception e)
            {
                // A failure while reading leaves GameCategories untouched, while a failure during
                // the copy inside the lock can leave it partly rebuilt; both are reported as
                // UnknowError unless the XML itself was malformed.
                hr = ErrorHandler.MakeErrorResult(ErrorCodes.XLiveError_UnknowError);
                hr.ErrorMessage = e.Message;
                hr.InnerException = e;
            }
        End:
            return hr;
        }
    }
}
