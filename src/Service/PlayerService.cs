/*
 * Fetches a player's profile, scores, achievements, friends and owned games, and parses each XML
 * reply into properties and collections on the requesting IPlayer. The constructor registers five
 * command names, each with its own parse handler. Each public *Async method builds an
 * XLiveTransport with one of those same names, stores the player as Sender, adds string parameters
 * and awaits BeginRequestAsync. Each parser takes the transport and the reply text, gets the
 * player back from Sender (and, for friends, the Follow_States parameter), and walks the reply
 * once with a forward-only XmlReader. Reply problems become a ProcessResult built by ErrorHandler,
 * while the request methods throw on a null player.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
namespace ElviRix.Service
{
    /// <summary>
    /// Every request here goes out with IsSecureTransport and IsEncrypt set to false. Every parser
    /// writes its results into the player object it finds on the transport, so callers see the data
    /// through IPlayer and the returned ProcessResult only reports success or an error code.
    /// </summary>
    internal class PlayerService : XLiveService
    {
        /// <summary>
        /// The command strings registered here must match, character for character, the Command
        /// values set in the request methods below; "Player.GetFirends", for example, is spelled
        /// the same way in GetFriendsAsync, and changing only one side breaks that pairing.
        /// </summary>
        protected internal PlayerService()
        {
            // Each ParseResultCommand wraps a private method taking (XLiveTransport, object);
            // every parser expects the object to be the reply text as a string.
            this.RegisterCommand("Player.GetProfile", new ParseResultCommand(this.ParseXMLPlayerPorfile));
            this.RegisterCommand("Player.GetMyScores", new ParseResultCommand(this.ParseXMLPlayerGetMyScores));
            this.RegisterCommand("Player.GetMyAchievements", new ParseResultCommand(this.ParseXMLPlayerMyAchievements));
            this.RegisterCommand("Player.GetFirends", new ParseResultCommand(this.ParseXMLPlayerGetMyFirends));
            this.RegisterCommand("Player.GetMyGames", new ParseResultCommand(this.ParseXMLPlayerGetMyGames));
        }

        /// <summary>
        /// Owner is optional: when it is null the request carries only Player_ID and no
        /// Player_Ticket. The reply is handled by ParseXMLPlayerPorfile, which writes
        /// player.OnlineStates and player.Profile.
        /// </summary>
        public async Task<ProcessResult> GetProfileAsync(OnlinePlayer3 Owner, IPlayer player)
        {
            // A null player is rejected before any transport is created, so no request is ever
            // sent without a Sender.
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            // Sender is what the parser later casts back to IPlayer; a transport whose Sender
            // isn't an IPlayer yields PARSE_ERROR there.
            transport.Sender = player;
            transport.Command = "Player.GetProfile";
            if (Owner != null)
                transport.Parameters.Add("Player_Ticket", Owner.PlayerTicket);
            transport.Parameters.Add("Player_ID", player.ID);
            // Profile requests go out over the non-secure, unencrypted path even when a
            // Player_Ticket is attached.
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Unfiltered form of the three GetMyScoresAsync overloads: no game, session or leaderboard
        /// parameter is sent. All three share the Player.GetMyScores parser, which refills
        /// player.MyScores.
        /// </summary>
        public async Task<ProcessResult> GetMyScoresAsync(IPlayer player)
        {
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetMyScores";
            transport.Parameters.Add("Player_ID", player.ID);
            transport.Parameters.Add("Account", player.AccountName);
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Narrows the score request to one game. A session with a non-blank ID wins over GameId:
        /// with session.ID "s1" and GameId "g1" only Game_Session=s1 is sent. When the session is
        /// null or its ID blank, a non-blank GameId is sent as Game_ID; with both missing the
        /// request equals the one-argument overload.
        /// </summary>
        public async Task<ProcessResult> GetMyScoresAsync(IPlayer player, OpenXGame session,string GameId)
        {
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetMyScores";
            transport.Parameters.Add("Player_ID", player.ID);
            transport.Parameters.Add("Account", player.AccountName);
            if (session != null && session.ID != null && session.ID.Trim() != "")
                transport.Parameters.Add("Game_Session", session.ID);
            else if (GameId != null && GameId.Trim() != "")
                transport.Parameters.Add("Game_ID", GameId);
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();

        }

        /// <summary>
        /// Unlike the other overloads, a null LeaderboardId is rejected; an empty or blank string
        /// still passes and is sent as Leaderboard_ID.
        /// </summary>
        public async Task<ProcessResult> GetMyScoresAsync(IPlayer player, string LeaderboardId)
        {
            if (player == null || LeaderboardId == null)
                throw new NullReferenceException("Player or Leaderboard Id can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetMyScores";
            transport.Parameters.Add("Player_ID", player.ID);
            transport.Parameters.Add("Account", player.AccountName);
            transport.Parameters.Add("Leaderboard_ID", LeaderboardId);
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Requests recent achievements plus per-game achievement summaries; the reply refills
        /// player.RencentAchievements and player.GameAchievement.
        /// </summary>
        public async Task<ProcessResult> GetMyAchievementsAsync(IPlayer player)
        {
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetMyAchievements";
            transport.Parameters.Add("Player_ID", player.ID);
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Same session-over-GameId order as the filtered GetMyScoresAsync: a non-blank session ID
        /// goes out as Game_Session, otherwise a non-blank GameId as Game_ID, otherwise neither.
        /// Unlike the score requests, no Account parameter is added.
        /// </summary>
        public async Task<ProcessResult> GetMyAchievementsAsync(IPlayer player,OpenXGame session,string GameId)
        {
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetMyAchievements";
            transport.Parameters.Add("Player_ID", player.ID);
            if (session != null && session.ID!=null && session.ID.Trim() != "")
                transport.Parameters.Add("Game_Session", session.ID);
            else if (GameId != null && GameId.Trim() != "")
                transport.Parameters.Add("Game_ID", GameId);
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// followState picks which relationship list the reply refills. It travels under
        /// Follow_States as the enum's integer value in text, and ParseXMLPlayerGetMyFirends reads
        /// that parameter back from the transport to decide what to clear and keep. A null
        /// followState leaves the parameter out, and the friends, followers and followings lists
        /// are then refilled together.
        /// </summary>
        public async Task<ProcessResult> GetFriendsAsync(IPlayer player, InternalFollowState? followState)
        {
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetFirends";
            transport.Parameters.Add("Player_ID", player.ID);
            transport.Parameters.Add("Account", player.AccountName);
            if (followState != null)
                transport.Parameters.Add("Follow_States", ((int)followState).ToString());
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Requests the games owned by the player; the reply refills player.MyGames.
        /// </summary>
        public async Task<ProcessResult> GetMyGamesAsync(IPlayer player)
        {
            if (player == null)
                throw new NullReferenceException("Player can not be null");
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Player.GetMyGames";
            transport.Parameters.Add("Player_ID", player.ID);
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Builds a PlayerProfile2 from the reply and assigns it to player.Profile only after the
        /// read loop ends. The Profile element must come before child elements such as Name or
        /// Points, because they assign into tempProfile, which exists only once Profile has been
        /// read.
        /// </summary>
        private ProcessResult ParseXMLPlayerPorfile(XLiveTransport Transport, object Target)
        {
            // oret starts as a fresh ProcessResult and is returned as is when the reply parses
            // cleanly; each failure replaces it with a result from ErrorHandler.
            ProcessResult oret = new ProcessResult();
            // A non-string payload, including null, yields BADRESULT before any XML is touched.
            string target = Target as string;
            if (target == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.BADRESULT);
                return oret;
            }
            IPlayer player = Transport.Sender as IPlayer;
            if (player == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.PARSE_ERROR);
                return oret;
            }
            // The reply is read forward-only and no element is revisited, which is why element
            // order matters to the handlers below.
            StringReader sr = new StringReader(target);
            XmlReader reader = XmlReader.Create(sr);
            // Stays null until a Profile element is read; its value after the loop decides whether
            // MISS_PROFILE is returned.
            PlayerProfile2 tempProfile = null;
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // An Error element ends parsing at once: oret is handed to ErrorHandle
                        // with the reader on the Error element, and the method returns before the
                        // profile assignment, so player.Profile keeps its previous value.
                        if (reader.Name == "Error")
                        {
                            XLiveService.ErrorHandle(oret, reader);
                            return oret;
                        }
                        // The Player wrapper has nothing read from it here; the loop just moves on
                        // to its children.
                        if (reader.Name == "Player")
                        {
                        }
                        else if (reader.Name == "Profile")
                        {
                            string odid = reader.GetAttribute("ID");
                            string ostate = reader.GetAttribute("State");
                            if (odid == null || odid.Trim() == "")
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_PROFILE_ID);
                                return oret;
                            }
                            // Convert.ToInt32 turns a missing State attribute (null) into 0, which
                            // passes the range check; a non-numeric value throws FormatException
                            // and ends as XML_BAD_RESULT.
                            int tempState = Convert.ToInt32(ostate);
                            // Only 0 through 4 are accepted as PresenceStatus values; State="5",
                            // for example, returns MISS_PROFILE_STATE before the presence is
                            // written.
                            if (tempState < 0 || tempState >4)
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_PROFILE_STATE);
                                return oret;
                            }
                            // Presence is written to the player as soon as Profile is read, before
                            // the rest of the reply is parsed, so it stays updated even if a later
                            // element fails.
                            player.OnlineStates = (PresenceStatus)tempState;
                            tempProfile = new PlayerProfile2(odid);
                        }
                        else if (reader.Name == "Name")
                        {
                            // ReadStartElement steps past the start tag so ReadContentAsString
                            // reads the element's text; every child element below uses the same
                            // two steps.
                            reader.ReadStartElement();
                            tempProfile.Title = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "Motto")
                        {
                            reader.ReadStartElement();
                            tempProfile.Motto = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "Region")
                        {
                            reader.ReadStartElement();
                            tempProfile.Region = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "Party")
                        {
                            reader.ReadStartElement();
                            tempProfile.Party = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "Level")
                        {
                            reader.ReadStartElement();
                            tempProfile.Level = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "Reputation")
                        {
                            reader.ReadStartElement();
                            tempProfile.Reputation = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "HomePage")
                        {
                            reader.ReadStartElement();
                            tempProfile.HomePage = reader.ReadContentAsString();
                        }
                        else if (reader.Name == "Friends")
                        {
                            reader.ReadStartElement();
                            // From here on the counters are read with ReadContentAsInt, so
                            // non-numeric text throws and lands in one of the catch blocks below.
                            tempProfile.Friends = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "Following")
                        {
                            reader.ReadStartElement();
                            tempProfile.Following = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "Followers")
                        {
                            reader.ReadStartElement();
                            tempProfile.Followers = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "Listed")
                        {
                            reader.ReadStartElement();
                            tempProfile.Listed = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "Points")
                        {
                            reader.ReadStartElement();
                            tempProfile.Points = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "MyGames")
                        {
                            reader.ReadStartElement();
                            tempProfile.MyGames = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "FavoriteGames")
                        {
                            reader.ReadStartElement();
                            tempProfile.FavoriteGames = reader.ReadContentAsInt();
                        }
                        else if (reader.Name == "MyAchievements")
                        {
                            reader.ReadStartElement();
                            tempProfile.MyAchievements = reader.ReadContentAsInt();
                        }
                    }
                }
            }
            catch (XmlException xe)
            {
                // The three catches map exceptions to codes by type: XML syntax problems become
                // XML_PARSE_ERROR, conversion failures XML_BAD_RESULT, and anything else, such as
                // a child element arriving before Profile, XML_UNKNOW. Each keeps the message and
                // exception on oret.
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_PARSE_ERROR);
                oret.ErrorMessage = xe.Message;
                oret.InnerException = xe;
            }
            catch (FormatException fe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_BAD_RESULT);
                oret.ErrorMessage = fe.Message;
                oret.InnerException = fe;
            }
            catch (Exception e)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_UNKNOW);
                oret.ErrorMessage = e.Message;
                oret.InnerException = e;
            }
            // This check runs even after a caught exception. A profile begun before the failure is
            // still assigned to the player while oret keeps the error code. If no Profile was ever
            // reached, any earlier error code is replaced by MISS_PROFILE.
            if (tempProfile != null)
            {
                player.Profile = tempProfile;
            }
            else
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_PROFILE);
                return oret;
            }
            return oret;
        }

        /// <summary>
        /// Rebuilds player.RencentAchievements and player.GameAchievement from the reply. Errors
        /// leave the read loop with break rather than return, so items added before the failing
        /// element stay in the lists while oret carries the error.
        /// </summary>
        private ProcessResult ParseXMLPlayerMyAchievements(XLiveTransport Transport, object Target)
        {
            ProcessResult oret = new ProcessResult();
            string target = Target as string;
            if (target == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.BADRESULT);
                return oret;
            }
            IPlayer player = Transport.Sender as IPlayer;
            if (player == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.PARSE_ERROR);
                return oret;
            }
            StringReader sr = new StringReader(target);
            XmlReader reader = XmlReader.Create(sr);
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Error")
                        {
                            // The break leaves the loop, and the method then returns the oret that
                            // ErrorHandle received.
                            XLiveService.ErrorHandle(oret, reader);
                            break;
                        }
                        if (reader.Name == "Player")
                        {
                            // The Player element names whose achievements follow. A missing ID, or
                            // one that differs from the requesting player's ID, stops parsing;
                            // when Player comes first, that happens before any list is cleared.
                            string odid = reader.GetAttribute("ID");
                            if (odid == null || odid.Trim() == "")
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_PLAYER_ID);
                                break;
                            }
                            if (odid != player.ID)
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.NO_MATCH_MY_ID);
                                break;
                            }                            
                        }
                        else if (reader.Name == "RecentAchievements")
                        {
                           // The list is emptied only when the RecentAchievements container
                           // appears, so a reply without it keeps the earlier entries and appends
                           // any Achievement elements to them.
                           lock (player.RencentAchievements)
                            {
                                player.RencentAchievements.Clear();
                            }                                                       
                        }
                        else if (reader.Name == "Achievement")
                        {
                            // Attributes are read as strings first; only IsSecret, IsEarned and
                            // Point are converted.
                            string aID = reader.GetAttribute("ID");
                            string aTitle = reader.GetAttribute("Title");
                            string aDesc = reader.GetAttribute("Description");
                            string aSecret = reader.GetAttribute("IsSecret");
                            // A missing or blank IsSecret means false. Otherwise Convert.ToBoolean
                            // accepts only "True" or "False" in any letter case, so a value like
                            // "1" throws FormatException and ends parsing with XML_BAD_RESULT;
                            // IsEarned below follows the same rule.
                            bool isSec = (aSecret == null || aSecret.Trim() == "" ? false : Convert.ToBoolean(aSecret));
                            string isEarned = reader.GetAttribute("IsEarned");
                            bool isEar = (isEarned == null || isEarned.Trim() == "" ? false : Convert.ToBoolean(isEarned));
                            string pUrl = reader.GetAttribute("ImageUrl");
                            // Point is not checked for presence: Convert.ToInt32 maps a missing
                            // attribute to 0, while a non-numeric one throws.
                            int aPoint = Convert.ToInt32(reader.GetAttribute("Point"));
                            AchievementItem temp = new AchievementItem(aID, aTitle, aDesc, aPoint);
                            // GetXImage is called only for a non-blank URL; otherwise Image stays
                            // as the AchievementItem constructor left it.
                            if (pUrl != null && pUrl.Trim() != "")
                                temp.Image = XImageManager.GetXImage(pUrl);
                            temp.IsEarned = isEar;
                            temp.IsSecret = isSec;
                            player.RencentAchievements.Add(temp);
                        }
                        else if (reader.Name == "Games")
                        {
                            // Like RecentAchievements, the per-game list is reset only when its
                            // Games container appears.
                            lock (player.GameAchievement)
                            {
                                player.GameAchievement.Clear();
                            }
                        }
                        else if (reader.Name == "Game")
                        {
                            string gId = reader.GetAttribute("ID");
                            string gName = reader.GetAttribute("Name");
                            // AwardCount and TotalCount follow the same rule as Point: absent
                            // gives 0, non-numeric throws.
                            int aCount = Convert.ToInt32(reader.GetAttribute("AwardCount"));
                            int tCount = Convert.ToInt32(reader.GetAttribute("TotalCount"));
                            string pUrl = reader.GetAttribute("PhotoUrl");
                            // Each pager is bound to XLiveGameManager2.CurrentSession as it stands
                            // while this reply is parsed; the session passed to
                            // GetMyAchievementsAsync is not used here.
                            AchievementPager gaTemp = new AchievementPager(XLiveGameManager2.CurrentSession);
                            gaTemp.GameID = gId;
                            gaTemp.GameName = gName;
                            gaTemp.AwardCount = aCount;
                            gaTemp.TotalCount = tCount;
                            // Owner links the pager back to the player whose reply created it.
                            gaTemp.Owner = player;
                            if (pUrl != null && pUrl.Trim() != "")
                                gaTemp.Image = XImageManager.GetXImage(pUrl);
                            lock (player.GameAchievement)
                            {
                                player.GameAchievement.Add(gaTemp);
                            }
                            
                        }
                    }
                }
            }
            catch (XmlException xe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_PARSE_ERROR);
                oret.ErrorMessage = xe.Message;
                oret.InnerException = xe;
            }
            catch (FormatException fe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_BAD_RESULT);
                oret.ErrorMessage = fe.Message;
                oret.InnerException = fe;
            }
            catch (Exception e)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_UNKNOW);
                oret.ErrorMessage = e.Message;
                oret.InnerException = e;
            }
            return oret;
        }

        /// <summary>
        /// Refills the player's relationship lists. Which lists are cleared and which entries are
        /// kept depend on the Follow_States parameter that GetFriendsAsync stored on the transport,
        /// not on anything in the reply.
        /// </summary>
        private ProcessResult ParseXMLPlayerGetMyFirends(XLiveTransport Transport, object Target)
        {
            ProcessResult oret = new ProcessResult();
            string target = Target as string;
            if (target == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.BADRESULT);
                return oret;
            }
            IPlayer player = Transport.Sender as IPlayer;
            if (player == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.PARSE_ERROR);
                return oret;
            }
            string followStates;
            // followStates stays null when GetFriendsAsync got a null followState, since the
            // parameter was then never added.
            Transport.Parameters.TryGetValue("Follow_States", out followStates);
            InternalFollowState? tempFollowState = null;
            if (followStates != null)
            {
                // The text is the integer written by GetFriendsAsync, so this restores the same
                // enum value.
                tempFollowState = (InternalFollowState)Convert.ToInt32(followStates);
            }
            // Clearing happens before the reply is read, so the chosen lists end up empty even
            // when the reply is an Error element or fails to parse. With no filter, three lists
            // are reset and Strangers keeps its entries.
            if (tempFollowState == null)
            {
                player.MyFirends.Clear();
                player.MyFollowers.Clear();
                player.MyFollowings.Clear();
            }
            else
            {
                // With a filter, only the list whose state equals the requested one is reset; the
                // value 0 selects Strangers.
                lock (player)
                {                    
                    if (tempFollowState == 0)
                    {
                        player.Strangers.Clear();
                    }
                    if (tempFollowState == InternalFollowState.FollowPlayer)
                    {
                        player.MyFollowings.Clear();
                    }
                    if (tempFollowState == InternalFollowState.FollowMe)
                    {
                        player.MyFollowers.Clear();
                    }
                    if (tempFollowState == InternalFollowState.Friends)
                    {
                        player.MyFirends.Clear();
                    }
                }
            }
            StringReader sr = new StringReader(target);
            XmlReader reader = XmlReader.Create(sr);
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Error")
                        {
                            // ErrorHandle receives oret with the reader on the Error element; the
                            // break then ends the loop and that oret is returned.
                            XLiveService.ErrorHandle(oret, reader);
                            break;
                        }                        
                        else if (reader.Name == "Friends")
                        {
                        }
                        else if (reader.Name == "Friend")
                        {
                            // Each Friend element becomes a new OnlinePlayer2 built from its ID
                            // and Account; Title, presence, follow state and photo come from its
                            // attributes. The Friends container itself carries nothing read here.
                            string fid = reader.GetAttribute("ID");
                            string facc = reader.GetAttribute("Account");
                            string ftitle = reader.GetAttribute("Title");
                            string fonstate = reader.GetAttribute("OnlineState");
                            string fpurl = reader.GetAttribute("PhotoUrl");
                            string ffstates = reader.GetAttribute("FollowStates");

                            // A Friend without an ID stops the loop with MISS_PLAYER_ID; friends
                            // already added stay in their lists.
                            if (fid == null || fid.Trim() == "")
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_PLAYER_ID);
                                break;
                            }
                            IPlayer Friend = new OnlinePlayer2(fid, facc);
                            Friend.Title = ftitle;
                            // Presence is clamped rather than rejected: a missing OnlineState
                            // converts to 0, and any value outside 0 through 4, such as 7, is
                            // replaced by 0. A non-numeric value still throws and ends as
                            // XML_BAD_RESULT.
                            int onState = Convert.ToInt32(fonstate);
                            if ((onState < 0) || (onState > 4))
                            {
                                onState = 0;
                            }
                            Friend.OnlineStates = (PresenceStatus)onState;

                            // Follow state is treated the same way with the range 0 through 3; an
                            // out-of-range value such as -1 becomes 0.
                            int followState = Convert.ToInt32(ffstates);
                            if ((followState < 0) || (followState > 3))
                            {
                                followState = 0;
                            }
                            Friend.FollowState = (InternalFollowState)followState;
                            if (fpurl != null && fpurl.Trim() != "")
                                Friend.Photo = XImageManager.GetXImage(fpurl);
                            // With no filter, the friend goes into the one list matching its own
                            // state among FollowPlayer, FollowMe and Friends; a friend in any
                            // other state is built but not stored.
                            if (tempFollowState == null)
                            {
                                lock (player)
                                {
                                    if (Friend.FollowState == InternalFollowState.FollowPlayer)
                                        player.MyFollowings.Add(Friend);
                                    if (Friend.FollowState == InternalFollowState.FollowMe)
                                        player.MyFollowers.Add(Friend);
                                    if (Friend.FollowState == InternalFollowState.Friends)
                                        player.MyFirends.Add(Friend);
                                }
                            }
                            else
                            {
                                // With a filter, a friend is stored only when its own state equals
                                // the requested one, so entries of other states are dropped; with
                                // Friends requested, for example, a FollowMe entry is ignored.
                                lock (player)
                                {
                                    if (tempFollowState == 0 && Friend.FollowState == 0)
                                        player.Strangers.Add(Friend);
                                    if (tempFollowState == InternalFollowState.FollowPlayer && Friend.FollowState == InternalFollowState.FollowPlayer)
                                        player.MyFollowings.Add(Friend);
                                    if (tempFollowState == InternalFollowState.FollowMe && Friend.FollowState == InternalFollowState.FollowMe)
                                        player.MyFollowers.Add(Friend);
                                    if (tempFollowState == InternalFollowState.Friends && Friend.FollowState == InternalFollowState.Friends)
                                        player.MyFirends.Add(Friend);
                                }
                                
                            }
                        }                        
                    }
                }
            }
            catch (XmlException xe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_PARSE_ERROR);
                oret.ErrorMessage = xe.Message;
                oret.InnerException = xe;
            }
            catch (FormatException fe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_BAD_RESULT);
                oret.ErrorMessage = fe.Message;
                oret.InnerException = fe;
            }
            catch (Exception e)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_UNKNOW);
                oret.ErrorMessage = e.Message;
                oret.InnerException = e;
            }
            return oret;
        }

        /// <summary>
        /// Rebuilds player.MyScores from Score elements. The player fields on each score (ID,
        /// account, title) are copied from the requesting player, while game and leaderboard fields
        /// come from the element's attributes.
        /// </summary>
        private ProcessResult ParseXMLPlayerGetMyScores(XLiveTransport Transport, object Target)
        {
            ProcessResult oret = new ProcessResult();
            string target = Target as string;
            if (target == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.BADRESULT);
                return oret;
            }
            IPlayer player = Transport.Sender as IPlayer;
            
            if (player == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.PARSE_ERROR);
                return oret;
            }
            StringReader sr = new StringReader(target);
            XmlReader reader = XmlReader.Create(sr);
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Error")
                        {
                            XLiveService.ErrorHandle(oret, reader);
                            break;
                        }                      
                        else if (reader.Name == "Scores")
                        {
                            // The list is reset only when a Scores container appears; Score
                            // elements outside one are appended to the existing entries.
                            player.MyScores.Clear();
                        }
                        else if (reader.Name == "Score")
                        {
                            string pid = reader.GetAttribute("GameID");
                            string pname = reader.GetAttribute("GameName");
                            string id = reader.GetAttribute("LeaderboardId");
                            string name = reader.GetAttribute("LeaderboardName");
                            string value = reader.GetAttribute("Score");
                            string rank = reader.GetAttribute("Rank");
                            string dpurl = reader.GetAttribute("PhotoUrl"); 

                            // GameID and GameName are both required; if either is missing or blank
                            // the loop stops with MISS_GAME_ID and earlier scores stay in the
                            // list.
                            if ((pid == null || pid.Trim() == "") || (pname == null || pname.Trim() == ""))
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_GAME_ID);
                                break;
                            }
                            // LeaderboardId is required too, giving MISS_SCORE_ID when absent,
                            // whereas LeaderboardName is optional and becomes an empty string.
                            if (id == null || id.Trim() == "")
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_SCORE_ID);
                                break;
                            }
                            ScoreClient score = new ScoreClient();
                            score.PlayerID = player.ID;
                            score.Account = player.AccountName;
                            score.Title = player.Title;
                            score.GameId = pid;
                            score.GameName = pname;
                            score.LeaderboardId = id;
                            score.LeaderboardName = name == null ? "" : name;
                            // The score value keeps the raw attribute text, possibly null; it is
                            // not parsed as a number.
                            score.Value = value;
                            // Rank is converted only when present and non-blank, so an absent Rank
                            // leaves ScoreClient's default, while non-numeric text throws
                            // FormatException and ends as XML_BAD_RESULT.
                            if (rank != null && rank.Trim() != "")
                            {
                                score.Rank = Convert.ToInt32(rank);
                            }
                            if (dpurl != null && dpurl.Trim() != "")
                                score.Image = XImageManager.GetXImage(dpurl);                            
                            player.MyScores.Add(score);
                        }
                    }
                }
            }
            catch (XmlException xe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_PARSE_ERROR);
                oret.ErrorMessage = xe.Message;
                oret.InnerException = xe;
            }
            catch (FormatException fe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_BAD_RESULT);
                oret.ErrorMessage = fe.Message;
                oret.InnerException = fe;
            }
            catch (Exception e)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_UNKNOW);
                oret.ErrorMessage = e.Message;
                oret.InnerException = e;
            }
            return oret;
        }

        /// <summary>
        /// Rebuilds player.MyGames from Game elements, taking a lock on the list for each clear and
        /// each add.
        /// </summary>
        private ProcessResult ParseXMLPlayerGetMyGames(XLiveTransport Transport, object Target)
        {
            ProcessResult oret = new ProcessResult();
            string target = Target as string;
            if (target == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.BADRESULT);
                return oret;
            }
            IPlayer player = Transport.Sender as IPlayer;

            if (player == null)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.PARSE_ERROR);
                return oret;
            }
            StringReader sr = new StringReader(target);
            XmlReader reader = XmlReader.Create(sr);
            
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Error")
                        {
                            XLiveService.ErrorHandle(oret, reader);
                            break;
                        }
                        else if (reader.Name == "Games")
                        {
                            // The reset happens when the Games container is read, so a reply that
                            // contains the container but lists no games still empties the list.
                            lock (player.MyGames)
                            {
                                player.MyGames.Clear();
                            }                            
                        }
                        else if(reader.Name == "Game")
                        {
                            string gid = reader.GetAttribute("ID");
                            string gname = reader.GetAttribute("Name");
                            string developer = reader.GetAttribute("Developer");
                            string rating = reader.GetAttribute("UserRating");
                            string marketid = reader.GetAttribute("MarketplaceId");
                            string purl = reader.GetAttribute("PhotoUrl");
                            // ID and Name are required; otherwise the loop stops with MISS_GAME_ID
                            // and the games read so far remain.
                            if((gid==null||gid.Trim()=="")||(gname==null||gname.Trim()==""))
                            {
                                oret = ErrorHandler.MakeErrorResult(ErrorCode.MISS_GAME_ID);
                                break;
                            }
                            MyGame2 game = new MyGame2();
                            game.GameID = gid;
                            game.Name = gname;
                            // Developer and MarketplaceId are copied without checks and may be
                            // null.
                            game.Developer = developer;
                            // An absent or blank UserRating defaults to 5. A numeric one is taken
                            // as is, so "3" gives 3, while non-numeric text throws FormatException
                            // and ends parsing with XML_BAD_RESULT.
                            if(rating==null||rating.Trim()=="")
                            {
                                game.UserRating = 5;
                            }
                            else
                            {
                                game.UserRating = Convert.ToInt32(rating);
                            }
                            game.MarketplaceId = marketid;                            
                            if (purl != null && purl.Trim() != "")
                                game.Image = XImageManager.GetXImage(purl);
                            lock (player.MyGames)
                            {
                                player.MyGames.Add(game);
                            }                            
                        }
                    }
                }
            }
            catch (XmlException xe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_PARSE_ERROR);
                oret.ErrorMessage = xe.Message;
                oret.InnerException = xe;
            }
            catch (FormatException fe)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_BAD_RESULT);
                oret.ErrorMessage = fe.Message;
                oret.InnerException = fe;
            }
            catch (Exception e)
            {
                oret = ErrorHandler.MakeErrorResult(ErrorCode.XML_UNKNOW);
                oret.ErrorMessage = e.Message;
                oret.InnerException = e;
            }
            return oret;
        }

    }
}
