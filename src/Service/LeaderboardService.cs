/*
 * Sends leaderboard score queries and score submissions to a remote service and turns its XML
 * replies into ScoreClient entries on a Leaderboard2. Each public async method validates its
 * input, fills an XLiveTransport with a command name and string parameters, stores the leaderboard
 * as the transport's Sender, and awaits BeginRequestAsync. The constructor pairs each command name
 * with a parser. Each parser expects that same transport and the reply text as a string, reads the
 * Sender back as the Leaderboard2, and writes scores into its Scores list. The four query commands
 * share one parser, while the submit command has its own parser, which also hands back the parsed
 * score in result.Tag.
 */
using System;
using System.Xml;
using System.Threading.Tasks;
using System.IO;

namespace ElviRix.Service
{
    /// <summary>
    /// Every command string set on a transport below has to match, character for character, one of
    /// the names registered in the constructor.
    /// </summary>
    internal class LeaderboardService : XLiveService
    {
        protected internal LeaderboardService()
        {
            // All four query commands share ParseXMLGetPlayerScores, so their replies must use the
            // same Pages, Scores and Score element layout.
            this.RegisterCommand("Leaderboard.GetHighScores", new ParseResultCommand(ParseXMLGetPlayerScores));
            this.RegisterCommand("Leaderboard.GetMyScores", new ParseResultCommand(this.ParseXMLGetPlayerScores));
            this.RegisterCommand("Leaderboard.GetFriendsScores", new ParseResultCommand(this.ParseXMLGetPlayerScores));
            this.RegisterCommand("Leaderboard.GetPlayersScores", new ParseResultCommand(this.ParseXMLGetPlayerScores));
            this.RegisterCommand("Leaderboard.SubmitScore", new ParseResultCommand(this.ParseXMLSubmitScore));
        }

        /// <summary>
        /// Base check used by every query. It throws ArgumentException for a null leaderboard, a
        /// null Session, or a negative Offset or Size. A value of zero passes for both Offset and
        /// Size; only negatives throw.
        /// </summary>
        void Validate(Leaderboard2 leaderboard)
        {
            if (leaderboard == null)
                throw new ArgumentException("leaderboard");
            if (leaderboard.Session == null)
                throw new ArgumentException("leaderboard is invalid");
            if (leaderboard.Offset < 0)
                throw new ArgumentException("Offset must be greater than 0");
            if (leaderboard.Size < 0)
                throw new ArgumentException("Size must be greater than 0");
        }

        /// <summary>
        /// Adds one rule to Validate: Key must be neither null nor empty. It does not check
        /// Profile, which several callers dereference.
        /// </summary>
        void ValidateProfile(Leaderboard2 leaderboard)
        {
            this.Validate(leaderboard);
            if (string.IsNullOrEmpty(leaderboard.Key))
                throw new ArgumentException("leaderboard is invalid, Profile is null");
        }

        /// <summary>
        /// Third link in the chain: Validate, then the Key check, then a non-null
        /// Session.CurrentPlayer.
        /// </summary>
        void ValidateProfileAndPlayer(Leaderboard2 leaderboard)
        {
            this.ValidateProfile(leaderboard);
            if (leaderboard.Session.CurrentPlayer == null)
                throw new ArgumentException("Game session is invalid, CurrentPlayer is null");
        }

        /// <summary>
        /// Defaults to RankPeriod.All with no sort, so no Sort parameter is sent.
        /// </summary>
        public async Task<ProcessResult> GetHighScoresAsync(Leaderboard2 leaderboard)
        {
            return await GetHighScoresAsync(leaderboard, RankPeriod.All, null);
        }

        public async Task<ProcessResult> GetHighScoresAsync(Leaderboard2 leaderboard, RankPeriod TimeRange)
        {
            return await GetHighScoresAsync(leaderboard, TimeRange, null);
        }

        /// <summary>
        /// Only the base Validate runs here, so a null or empty Key is sent as Leaderboard_ID just
        /// as it is.
        /// </summary>
        public async Task<ProcessResult> GetHighScoresAsync(Leaderboard2 leaderboard, RankPeriod TimeRange, SortOrder? sort)
        {
            this.Validate(leaderboard);

            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetHighScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Key);

            // Sort is added only when the caller gives one. Both enums are sent as their
            // underlying integer written as decimal text.
            if (sort.HasValue)
                transport.Parameters.Add("Sort", ((Int32)sort.Value).ToString());
            transport.Parameters.Add("Time_Range", ((Int32)TimeRange).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            // Plain, unencrypted transport, the same as most of the query methods.
            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        public async Task<ProcessResult> GetMyScoresAsync(Leaderboard2 leaderboard)
        {
            // Defaults to ascending sort.
            return await GetMyScoresAsync(leaderboard, SortOrder.Asc);
        }

        /// <summary>
        /// Requires a current player, whose ID identifies whose scores are fetched.
        /// </summary>
        public async Task<ProcessResult> GetMyScoresAsync(Leaderboard2 leaderboard, SortOrder sort)
        {
            this.ValidateProfileAndPlayer(leaderboard);

            OnlinePlayer3 player = leaderboard.Session.CurrentPlayer;

            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetMyScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Key);
            // The ticket goes only with a non-anonymous player. Player_ID is sent in both cases.
            if (player != null && !player.IsAnonymous)
                transport.Parameters.Add("Player_Ticket", player.PlayerTicket);
            transport.Parameters.Add("Player_ID", player.ID);
            transport.Parameters.Add("Sort", ((Int32)sort).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            // This is the one query sent over secure transport, and it is the only query that can
            // carry a Player_Ticket.
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return (await transport.BeginRequestAsync());
        }

        public async Task<ProcessResult> GetMyScoresAsync(Leaderboard2 leaderboard, string account)
        {
            return await GetMyScoresAsync(leaderboard, account, SortOrder.Asc);
        }

        /// <summary>
        /// This overload names the account explicitly. It takes Leaderboard_ID from Profile.ID
        /// rather than Key, and it sends Account instead of player data. It still requires
        /// CurrentPlayer through ValidateProfileAndPlayer.
        /// </summary>
        public async Task<ProcessResult> GetMyScoresAsync(Leaderboard2 leaderboard, string account, SortOrder sort)
        {
            this.ValidateProfileAndPlayer(leaderboard);
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetMyScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Profile.ID);
            transport.Parameters.Add("Account",account);
            transport.Parameters.Add("Sort", ((Int32)sort).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        public async Task<ProcessResult> GetFriendsScoresAsync(Leaderboard2 leaderboard)
        {
            return await GetFriendsScoresAsync(leaderboard, SortOrder.Asc);
        }

        /// <summary>
        /// Fetches friends' scores for the current player's ID. Leaderboard_ID comes from
        /// Profile.ID, so a null Profile throws NullReferenceException after validation has passed.
        /// </summary>
        public async Task<ProcessResult> GetFriendsScoresAsync(Leaderboard2 leaderboard, SortOrder sort)
        {
            this.ValidateProfileAndPlayer(leaderboard);
            OnlinePlayer3 player = leaderboard.Session.CurrentPlayer;
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetFriendsScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Profile.ID);
            transport.Parameters.Add("Player_ID", player.ID);
            transport.Parameters.Add("Sort", ((Int32)sort).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return (await transport.BeginRequestAsync());
        }

        public async Task<ProcessResult> GetFriendsScoresAsync(Leaderboard2 leaderboard, string account)
        {
            return await GetFriendsScoresAsync(leaderboard, account, SortOrder.Asc);
        }

        /// <summary>
        /// Only ValidateProfile runs here, so this overload works without a current player and
        /// identifies the user by the given account.
        /// </summary>
        public async Task<ProcessResult> GetFriendsScoresAsync(Leaderboard2 leaderboard, string account, SortOrder sort)
        {
            this.ValidateProfile(leaderboard);

            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetFriendsScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Profile.ID);
            transport.Parameters.Add("Account", account);
            transport.Parameters.Add("Sort", ((Int32)sort).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return (await transport.BeginRequestAsync());
        }

        public async Task<ProcessResult> GetPlayersScoresByAccountAsync(Leaderboard2 leaderboard, string AccountList)
        {
            return await GetPlayersScoresByAccountAsync(leaderboard, AccountList, SortOrder.Asc);
        }

        /// <summary>
        /// Sends the caller's AccountList string unchanged as one parameter. The type value
        /// "Account" tells the shared GetPlayersScores command how to read it.
        /// </summary>
        public async Task<ProcessResult> GetPlayersScoresByAccountAsync(Leaderboard2 leaderboard, string AccountList, SortOrder sort)
        {
            this.ValidateProfile(leaderboard);

            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetPlayersScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Profile.ID);
            transport.Parameters.Add("Account", AccountList);
            transport.Parameters.Add("type", "Account");
            transport.Parameters.Add("Sort", ((Int32)sort).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        public async Task<ProcessResult> GetPlayersScoresByPlayerIDAsync(Leaderboard2 leaderboard, string PlayerList)
        {
            return await GetPlayersScoresByPlayerIDAsync(leaderboard, PlayerList, SortOrder.Asc);
        }

        /// <summary>
        /// Same command as the account variant, but PlayerList goes in Player_ID and type is
        /// "PlayerID".
        /// </summary>
        public async Task<ProcessResult> GetPlayersScoresByPlayerIDAsync(Leaderboard2 leaderboard, string PlayerList, SortOrder sort)
        {
            this.ValidateProfile(leaderboard);

            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.GetPlayersScores";
            transport.Parameters.Add("Game_Session", leaderboard.Session.ID);
            transport.Parameters.Add("Leaderboard_ID", leaderboard.Profile.ID);
            transport.Parameters.Add("Player_ID", PlayerList);
            transport.Parameters.Add("type", "PlayerID");
            transport.Parameters.Add("Sort", ((Int32)sort).ToString());
            transport.Parameters.Add("Offset", leaderboard.Offset.ToString());
            transport.Parameters.Add("Size", leaderboard.Size.ToString());

            transport.IsSecureTransport = false;
            transport.IsEncrypt = false;

            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// This one parser serves all four score queries. The Scores element clears
        /// leaderboard.Scores, so each page or query replaces the scores already there.
        /// </summary>
        private ProcessResult ParseXMLGetPlayerScores(XLiveTransport Transport, object Target)
        {
			Leaderboard2 leaderboard;
			ProcessResult result = new ProcessResult();
			string XmlParseText;

			// The reply must arrive as text. Any other Target returns InvalidParameter before the
			// leaderboard is touched.
			if ( !(Target is string) ) {
				result = ErrorHandler.MakeErrorResult (XLiveResult.InvalidParameter);
				return result;
			}
            XmlParseText = (string)Target;

			// The leaderboard is recovered from the transport's Sender, which every request method
			// sets. Any other sender returns InvalidSender.
			if ( !(Transport.Sender is Leaderboard2) ) {
				result = ErrorHandler.MakeErrorResult (XLiveResult.InvalidSender);
				return result;
			}
            leaderboard = (Leaderboard2)Transport.Sender;


	     	StringReader sr = new StringReader(XmlParseText);
	        XmlReader reader = XmlReader.Create(sr);

            try
            {
				// The lock makes the Clear and the following Adds one step for any other code that
				// also locks this leaderboard.
				lock (leaderboard) {
					while (reader.Read ()) {//each element in document
						if (reader.NodeType == XmlNodeType.Element) {
							// An Error element fills result through ErrorHandle and ends the loop.
							// Scores added before it stay in the list.
							if (reader.Name == "Error") {
								XLiveService.ErrorHandle (result, reader);
				        		break;
				    		} else if (reader.Name == "Pages") {
				        	    // This extra Read moves past the node that directly follows the
				        	    // Pages start tag. The loop's own Read then goes on from the node
				        	    // after that, so that first node is never examined.
				        	    reader.Read();
				    		} else if (reader.Name == "Scores") {
				        	    // A new list of scores replaces the one from an earlier page or
				        	    // query.
				        	    leaderboard.Scores.Clear();
				        	} else if (reader.Name == "Score") {
				        	    // Only a Type attribute that trims to "Anonymous" marks the entry
				        	    // anonymous. A missing Type counts as a named player.
				        	    string typeString = reader.GetAttribute("Type");
				        	    bool isAnonymous = false;
								if (typeString != null)
				        	            isAnonymous = (typeString.Trim() == "Anonymous");
				        	
				        	    ScoreClient score = new ScoreClient();
				        	    score.Account = reader.GetAttribute("Account");
				        	    score.Value = reader.GetAttribute("Score");
				        	    // Convert.ToInt32 of a missing Rank gives 0. Non-numeric text
				        	    // throws FormatException, and a value beyond Int32 throws
				        	    // OverflowException, which falls to the general catch.
				        	    score.Rank = Convert.ToInt32(reader.GetAttribute("Rank"));
				        	    score.IsAnonymous = isAnonymous;
				        	    if (isAnonymous)
				        	    {
				        	        // For anonymous entries the ID comes from the Anonymous
				        	        // attribute and the Title is fixed, whatever the reply
				        	        // contains.
				        	        score.PlayerID = reader.GetAttribute("Anonymous");
				        	        score.Title = "Anonymous";
				        	    }
				        	    else
				        	    {
				        	        score.PlayerID = reader.GetAttribute("PlayerID");
				        	        score.Title = reader.GetAttribute("Title");
				        	    }
				        	    // An image is looked up only for a URL that is not blank.
				        	    string imgUrl = reader.GetAttribute("PhotoUrl");
				        	    if (imgUrl != null && imgUrl.Trim() != "") {
				        	       score.Image = XImageManager.GetXImage (imgUrl);
				        	    }
				        	    leaderboard.Scores.Add(score);
				        	}
				        }
				    }
				}
            }
            catch (XmlException e)
            {
                // Malformed XML maps to XmlParserError, bad number text maps to XmlValueDifferent,
                // and anything else maps to XmlParseFailed. In every case, scores already added by
                // that point stay on the leaderboard.
                result = ErrorHandler.MakeErrorResult(XLiveResult.XmlParserError);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            catch (FormatException e)
            {
                result = ErrorHandler.MakeErrorResult(XLiveResult.XmlValueDifferent);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            catch (Exception e)
            {
                result = ErrorHandler.MakeErrorResult(XLiveResult.XmlParseFailed);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }

            // On success this is the fresh ProcessResult made at the start, unless an Error
            // element filled it.
            return result;
        }

		/// <summary>
		/// The session is passed separately from leaderboard.Session and supplies the game session
		/// and player data. Null arguments throw NullReferenceException rather than
		/// ArgumentException.
		/// </summary>
		public async Task<ProcessResult> SubmitScoreAsync(Leaderboard2 leaderboard, OpenXGame session, ScoreClient scores)
        {
            if (leaderboard == null || session == null || scores == null)
            {
                throw new NullReferenceException();
            }
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = leaderboard;
            transport.Command = "Leaderboard.SubmitScore";
            transport.Parameters.Add("Game_Session", session.ID);
            // CurrentPlayer is used without a null check, so a session with no current player
            // throws NullReferenceException here.
            if ( !session.CurrentPlayer.IsAnonymous)
                transport.Parameters.Add("Player_Ticket", session.CurrentPlayer.PlayerTicket);
            // The Anonymous ID is always sent, whether or not the player is anonymous.
            transport.Parameters.Add("Anonymous", session.AnonymousID);
            // Profile.ID is preferred. Key is the fallback and may itself be null.
            if (leaderboard.Profile != null)
            {
                transport.Parameters.Add("Leaderboard_ID", leaderboard.Profile.ID);
            }
            else
            {
                transport.Parameters.Add("Leaderboard_ID", leaderboard.Key);
            }
            transport.Parameters.Add("Score", scores.Value.ToString());
            transport.Parameters.Add("UserRating", scores.UserRating.ToString());
            // A comment made only of whitespace is left out entirely.
            if(scores.Comments != null && scores.Comments.Trim() != "")
                transport.Parameters.Add("Comment", scores.Comments);

            // The submitted score stays on the transport as its Tag.
            transport.Tag = scores;

            // Like GetMyScoresAsync, submission uses secure transport and may carry the player
            // ticket.
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// Unlike the query parser, this one neither clears Scores nor locks the leaderboard. Each
        /// parsed Score is appended to whatever the list already holds.
        /// </summary>
        private ProcessResult ParseXMLSubmitScore(XLiveTransport Transport, object Target)
        {
			ProcessResult result = new ProcessResult();
			string XmlParseText;

			if ( !(Target is string) ) {
				result = ErrorHandler.MakeErrorResult (XLiveResult.InvalidParameter);
				return result;
			}
            XmlParseText = (string)Target;

			if ( !(Transport.Sender is Leaderboard2) ) {
				result = ErrorHandler.MakeErrorResult (XLiveResult.InvalidSender);
				return result;
			}
            Leaderboard2 leaderboard = (Leaderboard2)Transport.Sender;
            
            StringReader sr = new StringReader(XmlParseText);
            XmlReader reader = XmlReader.Create(sr);
            ScoreClient score = null;

            try {
                while (reader.Read ()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        if (reader.Name == "Error") {
                            XLiveService.ErrorHandle (result, reader);
                            break;
                        }  else if (reader.Name == "Leaderboard") {
                            // A blank ID stops parsing with NoLeaderboardID. With Key "A" and a
                            // reply ID of "B", parsing stops with NotMatchingLeaderboardID. A null
                            // Key skips the comparison.
                            string id = reader.GetAttribute("ID");
							if (id == null || id.Trim() == "") {
								result = ErrorHandler.MakeErrorResult (XLiveResult.NoLeaderboardID);
								break;
							}
                            if (leaderboard.Key != null && id != leaderboard.Key) {
								result = ErrorHandler.MakeErrorResult (XLiveResult.NotMatchingLeaderboardID);
        	                    break;
            	            }
                        } else if (reader.Name == "Score") {
                            score = new ScoreClient();
                            // This parser reads a lowercase "type" attribute. A missing value or
                            // one that trims to "Online" fills the named-player fields, and any
                            // other value is treated as anonymous.
                            string type = reader.GetAttribute("type");
                            if (type == null || type.Trim() == "Online") {
                                score.PlayerID = reader.GetAttribute("PlayerID");
                                score.Account = reader.GetAttribute("Account");
                                score.Title = reader.GetAttribute("Title");
                            } else { //Anonymous
                                score.AnonymousID = reader.GetAttribute("Anonymous");
                            }
                            score.Value = reader.GetAttribute("Score");
                            score.Comments = reader.GetAttribute("Comment");
                            // A missing UserRating converts to 0. Text is parsed with the current
                            // culture's number format, and text that cannot be parsed throws
                            // FormatException.
                            score.UserRating = Convert.ToSingle(reader.GetAttribute("UserRating"));
                            // Rank is optional here. When it is absent, the score keeps its
                            // default rank.
                            string rank = reader.GetAttribute("Rank");
                            if (rank != null)
                            {
                                score.Rank = Convert.ToInt32(rank);
                            }
                            string imgUrl = reader.GetAttribute("PhotoUrl");
                            if (imgUrl != null && imgUrl.Trim() != "")
                            {
                                score.Image = XImageManager.GetXImage(imgUrl);
                            }
                            leaderboard.Scores.Add(score);
                        }
                    }
                }
            }
            catch (XmlException e)
            {
                result = ErrorHandler.MakeErrorResult(XLiveResult.XmlParserError);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            catch (FormatException e)
            {
                result = ErrorHandler.MakeErrorResult(XLiveResult.XmlValueDifferent);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            catch (Exception e)
            {
                result = ErrorHandler.MakeErrorResult(XLiveResult.XmlParseFailed);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }

            // The last Score element read becomes result.Tag. This also happens when a later Error
            // element or exception has turned result into an error.
            if(score != null)
                result.Tag = score;

            return result;
        }
    }
}
