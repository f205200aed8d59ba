/*
 * Builds and sends the logon web requests for game sessions and players, then parses their XML
 * replies back into session and player state. The constructor pairs each command name with a reply
 * parser. The public methods fill an XLiveTransport with parameters and await it. Session commands
 * send the OpenXGame as Sender and player commands send the OnlinePlayer3, so each parser casts
 * Sender back to find its objects. Both logon parsers lead into LogonParseXML. CreateSession has
 * to run first, because its reply stores the GameID, session ID and owner that later replies are
 * checked against.
 */
using ElviRix;
using ElviRix.Service;
using ElviRix.Utility;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Windows.Storage;

namespace ElviRix.Service
{
    /// <summary>
    /// Login service
    /// </summary>
    internal class LoginService : XLiveService
    {
        /// <summary>
        /// Create login service instance.
        /// </summary>
        protected internal LoginService()
        {
            // Each command string must match the Command that a request method sets. The three
            // session commands share ParseLogonServiceXML because their transport Sender is an
            // OpenXGame.
            RegisterCommand("Logon.CreateSession", ParseLogonServiceXML);
            RegisterCommand("Logon.CloseSession", ParseLogonServiceXML);
            RegisterCommand("Logon.QuerySession", ParseLogonServiceXML);

            // These commands are sent with an OnlinePlayer3 as Sender, so their replies go to the
            // parser that casts Sender to a player and reaches the session through
            // player.CurrentSession.
            RegisterCommand("Logon.Logon", ParseXMLLogonServicePlayer);
            RegisterCommand("Logon.Logoff", ParseXMLLogonServicePlayer);
            RegisterCommand("Logon.CreateAccount", ParseXMLLogonServicePlayer);
            // The upload reply has its own parser because it carries a Url element rather than
            // GameSession and Owner data.
            RegisterCommand("Logon.UploadPhoto",ParseXMLUploadPlayerPhoto);
        }

        #region Public
        /// <summary>
        /// Create Game Session.
        /// </summary>
        /// <param name="session">OpenXGame instance</param>
        /// <param name="SecretKey">ElviRix Service Secret Key</param>
        /// <returns>A <see cref="Task"/> for async operation control</returns>
        internal async Task<ProcessResult> CreateGameSessionAsync(OpenXGame session, String SecretKey)
        {
            // A null session throws before any transport is created, so nothing is sent.
            if (session == null)
            {
                throw new NullReferenceException("Game Session can not be null");
            }
            // Each request gets a new transport owned by this service. Sender is set to the
            // session so ParseLogonServiceXML can cast it back and update it.
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = session;
            transport.Command = "Logon.CreateSession";
            transport.Parameters.Add("Secret_key", SecretKey);
            // Every device field is optional and is added only when non-null and not blank. For
            // example, an OS value of "  " is left out entirely rather than sent as an empty
            // parameter.
            String DeviceID = Utility.XLiveDeviceManager.GetDeviceUniqueID();
            if (DeviceID != null && DeviceID.Trim() != "")
            {
                transport.Parameters.Add("Device_ID", DeviceID);
            }
            String Version = XLiveVersion2.GetVersion();
            if (Version != null && Version.Trim() != "")
            {
                transport.Parameters.Add("Version", Version);
            }
            String os = Utility.XLiveDeviceManager.GetOS();
            if (os != null && os.Trim() != "")
            {
                transport.Parameters.Add("OS", os);
            }
            String DeviceName = Utility.XLiveDeviceManager.GetDeviceName();
            if (DeviceName != null && DeviceName.Trim() != "")
            {
                transport.Parameters.Add("DeviceName", DeviceName);
            }
            String DeviceFirmwareVersion = Utility.XLiveDeviceManager.GetDeviceFirmwareVersion();
            if (DeviceFirmwareVersion != null && DeviceFirmwareVersion.Trim() != "")
            {
                transport.Parameters.Add("DeviceFirmwareVersion", DeviceFirmwareVersion);
            }
            String DeviceHardwareVersion = Utility.XLiveDeviceManager.GetDeviceHardwareVersion();
            if (DeviceHardwareVersion != null && DeviceHardwareVersion.Trim() != "")
            {
                transport.Parameters.Add("DeviceHardwareVersion", DeviceHardwareVersion);
            }
            String DeviceManufacturer = Utility.XLiveDeviceManager.GetDeviceManufacturer();
            if (DeviceManufacturer != null && DeviceManufacturer.Trim() != "")
            {
                transport.Parameters.Add("DeviceManufacturer", DeviceManufacturer);
            }
            String DeviceTotalMemory = Utility.XLiveDeviceManager.GetDeviceTotalMemory();
            if (DeviceTotalMemory != null && DeviceTotalMemory.Trim() != "")
            {
                transport.Parameters.Add("DeviceTotalMemory", DeviceTotalMemory);
            }

            // Credentials depend on the player kind. A non-anonymous Normal player sends Account
            // and a decrypted Password. A Social player with a non-empty token sends Token. Any
            // other player sends neither, which leaves only the Anonymous ID below.
            if (session.CurrentPlayer != null)
            {
                //if local storage account
                if (session.CurrentPlayer.IsAnonymous==false && session.CurrentPlayer.Type == PrivacyLevel.Normal)
                {
                    transport.Parameters.Add("Account", session.CurrentPlayer.AccountName);
                    // The player's Password is kept encrypted and decrypted here, so the parameter
                    // carries the decrypted value.
                    transport.Parameters.Add("Password", CryptManager.Decrypt(session.CurrentPlayer.Password));
                }
                else if (session.CurrentPlayer.Type == PrivacyLevel.Social && (!String.IsNullOrEmpty(session.CurrentPlayer.SocialLoginSucessToken)))//social
                {
                    transport.Parameters.Add("Token", session.CurrentPlayer.SocialLoginSucessToken);
                }
            }
            // The anonymous ID is added on every path, whether or not credentials were added
            // above.
            transport.Parameters.Add("Anonymous", session.AnonymousID);
            // Every request method in this class sets the same pair of flags: secure transport on,
            // payload encryption off.
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            // Awaits the request and returns the ProcessResult that the transport produces for it.
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// To close the current game session.
        /// </summary>
        /// <param name="session">The current game session instance </param>
        /// <returns>The task for service request</returns>
        public async Task<ProcessResult> CloseGameSessionAsync(OpenXGame session)
        {
            if (session == null)
            {
                throw new NullReferenceException("Game Session can not be null");
            }
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = session;
            transport.Command = "Logon.CloseSession";
            // Sends the session ID and player ticket that earlier replies stored.
            // session.CurrentPlayer is read without a check, so it must be non-null here. The
            // parser expects the reply state to show the session as closed.
            transport.Parameters.Add("Game_Session", session.ID);
            transport.Parameters.Add("Player_Ticket", session.CurrentPlayer.PlayerTicket);
            transport.Parameters.Add("Anonymous", session.AnonymousID);
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }

        /// <summary>
        /// To Query the current game session state.
        /// </summary>
        /// <param name="session">The current game session instance</param>
        /// <returns>The task for service request</returns>
        public async Task<ProcessResult> QuerySessionAsync(OpenXGame session)
        {
            if (session == null)
            {
                throw new NullReferenceException("Game Session can not be null");
            }
            XLiveTransport transport = XLiveTransport.Create(this);
            transport.Sender = session;
            transport.Command = "Logon.QuerySession";
            // Sends the same identifiers as CloseGameSessionAsync. Its reply is parsed for GameID,
            // state and session ID, and state 2 there is reported as a closed session.
            transport.Parameters.Add("Game_Session", session.ID);
            transport.Parameters.Add("Player_Ticket", session.CurrentPlayer.PlayerTicket);
            transport.Parameters.Add("Anonymous", session.AnonymousID);
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return await transport.BeginRequestAsync();
        }
        
        /// <summary>
        /// To logon the player to cloud.
        /// </summary>
        /// <param name="player">The player instance</param>
        /// <returns>The task for service request</returns>
        public async Task<ProcessResult> PlayerLogonAsync(OnlinePlayer3 player)
        {
            // Anonymous players are rejected before anything is sent. player and
            // player.CurrentSession are dereferenced without checks, so both must be non-null.
            if (player.IsAnonymous)
            {
                throw new NotSupportedException("Anonymous Player can not logon");
            }
            var transport = XLiveTransport.Create(this);
            // Using the player as Sender routes the reply to ParseXMLLogonServicePlayer, which
            // needs player.CurrentSession to be set.
            transport.Sender = player;
            transport.Command = "Logon.Logon";
            transport.Parameters.Add("Game_Session", player.CurrentSession.ID);
            transport.Parameters.Add("Account", player.AccountName);
            // As in CreateGameSessionAsync, the stored encrypted password is decrypted before it
            // is sent.
            transport.Parameters.Add("Password", CryptManager.Decrypt(player.Password));
            transport.Parameters.Add("Anonymous", player.CurrentSession.AnonymousID);
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return (await transport.BeginRequestAsync());
        }

        /// <summary>
        /// To logoff the player from cloud service.
        /// </summary>
        /// <param name="player">The player instance</param>
        /// <returns>The task for service request</returns>
        public async Task<ProcessResult> PlayerLogoffAsync(OnlinePlayer3 player)
        {
            if (player == null)
            {
                throw new NullReferenceException("Player can not be null");
            }
            var transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Logon.Logoff";
            transport.Parameters.Add("Game_Session", player.CurrentSession.ID);
            // The ticket identifies the player being logged off. When a Logoff reply parses, a
            // non-anonymous current player is reset to an anonymous identity.
            transport.Parameters.Add("Player_Ticket", player.PlayerTicket);
            transport.Parameters.Add("Anonymous", player.CurrentSession.AnonymousID);
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return(await transport.BeginRequestAsync());
        }

        /// <summary>
        /// To create new accoutn for player
        /// </summary>
        /// <param name="player">The player instance</param>
        /// <param name="AccountName">Account name</param>
        /// <param name="Password">The password</param>
        /// <param name="TitleName">The title name</param>
        /// <returns>The task for service request</returns>
        public async Task<ProcessResult> CreateNewAccountAsync(OnlinePlayer3 player, String AccountName, String Password , String TitleName)
        {
            if (player == null)
            {
                throw new NullReferenceException("Player can not be null");
            }
            var transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Logon.CreateAccount";
            transport.Parameters.Add("Game_Session", player.CurrentSession.ID);
            transport.Parameters.Add("Account", AccountName);
            // The Password argument goes through Decrypt just like a stored password, so callers
            // pass it in encrypted form.
            transport.Parameters.Add("Password", CryptManager.Decrypt(Password));
            transport.Parameters.Add("Title", TitleName);
            transport.Parameters.Add("Anonymous", player.CurrentSession.AnonymousID);
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return (await transport.BeginRequestAsync());
        }

        /// <summary>
        ///To Upload playe photo
        /// </summary>
        /// <param name="player">The player instance</param>
        /// <returns>The task for service request</returns>
        public async Task<ProcessResult> UploadPlayerPhotoAsync(OnlinePlayer3 player)
        {
            // Both the player and its session are required, and a missing one of either throws the
            // same message.
            if (player == null || player.CurrentSession==null)
            {
                throw new NullReferenceException("Player can not be null");
            }
            var transport = XLiveTransport.Create(this);
            transport.Sender = player;
            transport.Command = "Logon.UploadPhoto";
            transport.Parameters.Add("Game_Session", player.CurrentSession.ID);
            // Unlike the other player commands, this one sends no Anonymous parameter; only the
            // session ID and player ticket go with it.
            transport.Parameters.Add("Player_Ticket", player.PlayerTicket);
            transport.IsSecureTransport = true;
            transport.IsEncrypt = false;
            return (await transport.BeginRequestAsync());
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// To parse the XML for the upload photo request
        /// </summary>
        /// <param name="Transport">The transport for the request</param>
        /// <param name="Target">The target object for the transport</param>
        private ProcessResult ParseXMLUploadPlayerPhoto(XLiveTransport Transport, object Target)
        {
            // result starts as a new ProcessResult and is returned as is when the reply holds no
            // Error element. A Target that is not a string returns WRONG_ARGUMENT_TYPE.
            ProcessResult result = new ProcessResult();
            String Text = Target as String;
            if (Text == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.WRONG_ARGUMENT_TYPE);
                return (result);
            }
            // Sender is set to the player by UploadPlayerPhotoAsync. A null player or session
            // yields PLAYER_NULL or SESSION_NULL before any XML is read.
            OnlinePlayer3 player = Transport.Sender as OnlinePlayer3;
            String Command = Transport.Command;

            if (player == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.PLAYER_NULL);
                return result;
            }
            OpenXGame session = player.CurrentSession;
            if (session == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.SESSION_NULL);
                return result;
            }
            // Every element is scanned. An Error element hands the reader to ErrorHandle, which
            // fills result in place, and the method returns at once. Each Url element's UploadUrl
            // overwrites the previous one, so the last one wins.
            StringReader Reader = new StringReader(Text);
            XmlReader XmlReader = XmlReader.Create(Reader);
            String uploadURL = "";
            try
            {
                while (XmlReader.Read())
                {
                    if (XmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (XmlReader.Name == "Error")
                        {
                            ErrorHandle(result, XmlReader);
                            return result;
                        }
                        else if (XmlReader.Name == "Url")
                        {
                            uploadURL = XmlReader.GetAttribute("UploadUrl");
                        }
                    }
                }
            }
            catch (XmlException e)
            {
                // A malformed reply replaces result with XML_FORMAT_ERROR. Execution still falls
                // through, so Tag is set on that error result too.
                result = ErrorHandler.MakeErrorResult(ErrorCode.XML_FORMAT_ERROR);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }

            // Tag carries the upload URL. If the reply has no Url element, Tag is the empty
            // string, for example on a reply that holds only a root element.
            result.Tag = uploadURL;
            return result;
        }
        /// <summary>
        /// To parse the XML for the player logon, logoff and account requests.
        /// </summary>
        /// <param name="Transport">The transport for the request</param>
        /// <param name="Target">The target object for the transport</param>
        private ProcessResult ParseXMLLogonServicePlayer(XLiveTransport Transport, object Target)
        {
            // Replaced with an error result if Target is not a string or the player or session is
            // missing. Otherwise it is handed to LogonParseXML, which either fills it or replaces
            // it.
            ProcessResult result = new ProcessResult();
            String Text = Target as String;
            if (Text == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.WRONG_ARGUMENT_TYPE);
                return (result);
            }
            // The player commands set Sender to the OnlinePlayer3, so a session-typed Sender here
            // yields PLAYER_NULL.
            OnlinePlayer3 player = Transport.Sender as OnlinePlayer3;
            String Command = Transport.Command;

            if (player == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.PLAYER_NULL);
                return result;
            }
            OpenXGame session = player.CurrentSession;
            if (session == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.SESSION_NULL);
                return result;
            }

            // The player itself is passed as player, while LogonParseXML still works on
            // session.CurrentPlayer for Logoff resets and anonymous owners.
            result = LogonParseXML(result, Text, session, player,Command);
            
            return result;
        }

        /// <summary>
        /// To parser the XML for login service
        /// </summary>
        /// <param name="Transport">The transport for the request</param>
        /// <param name="Target">The target object for the transport</param>
        private ProcessResult ParseLogonServiceXML(XLiveTransport Transport, object Target)
        {
            ProcessResult result = new ProcessResult();
            String Text = Target as String;
            if (Text == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.WRONG_ARGUMENT_TYPE);
                return (result);
            }
            // The session commands set Sender to the OpenXGame. The player passed on is
            // session.CurrentPlayer, which may be null; the Owner branch would then throw, and
            // that exception is caught as XML_UNKNOWN_EXCEPTION.
            OpenXGame session = Transport.Sender as OpenXGame;
            String Command = Transport.Command;

            if (session == null)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.SESSION_NULL);
                return result;
            }

            result =LogonParseXML(result, Text, session, session.CurrentPlayer, Command);

            
            return result;
        }
 
        /// <summary>
        /// To Parse response XML from server
        /// </summary>
        /// <param name="result">Store the parse result</param>
        /// <param name="Text">Response XML</param>
        /// <param name="session">The current game session</param>
        /// <param name="player">The current login player</param>
        /// <param name="Command">The transport commnad</param>
        /// <returns>ProcessResult</returns>
        private static ProcessResult LogonParseXML(ProcessResult result, String Text, OpenXGame session, OnlinePlayer3 player, String Command)
        {
            // Walks the reply element by element. Each failed check replaces result with a
            // specific error and breaks out of the loop, so later elements are never read. Changes
            // already written to session or player stay in place.
            StringReader Reader = new StringReader(Text);
            XmlReader XmlReader = XmlReader.Create(Reader);
            try
            {
                while (XmlReader.Read())
                {
                    if (XmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (XmlReader.Name == "Error")
                        {
                            // ErrorHandle fills the passed result in place. The loop then stops,
                            // so no later GameSession or Owner data is applied.
                            ErrorHandle(result, XmlReader);
                            break;
                        }
                        else if (XmlReader.Name == "GameSession")
                        {
                            // A missing or blank GameID fails with GAMEID_EMPTY before any session
                            // field is changed.
                            String GameID = XmlReader.GetAttribute("GameID");
                            if (GameID == null || GameID.Trim() == "")
                            {
                                result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_GAMEID_EMPTY);
                                break;
                            }
                            else
                            {
                                // Only CreateSession adopts the GameID. Every other command must
                                // return exactly the stored value, compared case-sensitively and
                                // untrimmed, or it fails with GAMEID_MISMATCH.
                                if (Command=="Logon.CreateSession")
                                {
                                    session.GameID = GameID;
                                }
                                else if (session.GameID!=GameID)
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_GAMEID_MISMATCH);
                                    break;
                                }
                            }

                            // Convert.ToInt32 turns a missing State into 0, and non-numeric text
                            // throws a FormatException that is caught as XML_WRONG_FORMAT. Only 0
                            // to 2 are cast to ServiceState; anything else is an unknown-state
                            // error.
                            int state = Convert.ToInt32(XmlReader.GetAttribute("State"));
                            if (state >= 0 && state < 3)
                            {
                                session.States = (ServiceState)state;
                            }
                            else
                            {
                                result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_UNKNOWN_GAMESESSION_STATES);
                                break;
                            }
                            // States is already stored before this check. For example, a
                            // CloseSession reply with State="1" records state 1 and then returns
                            // SESSION_TIMEOUT. For every other command, state 2 fails as
                            // GAMESESSION_CLOSED.
                            if (Command=="Logon.CloseSession" )
                            {
                                if (state > 1 )
                                {
                                }
                                else
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_SESSION_TIMEOUT);
                                    break;
                                }

                            }
                            else if (state > 1)
                            {
                                result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_GAMESESSION_CLOSED);
                                break;
                            }

                            if (Command =="Logon.CreateSession")
                            {
                                // Only CreateSession reads Timeout; a missing attribute converts
                                // to 0.
                                session.TimeOut = Convert.ToInt64(XmlReader.GetAttribute("Timeout"));
                            }

                            // Moves one node forward to reach the element's text, which is the
                            // session ID. If that node is not text, as with an empty element, the
                            // ID check is skipped, and the outer loop carries on from the node
                            // reached here.
                            XmlReader.Read();
                            if (XmlReader.NodeType == XmlNodeType.Text)
                            {
                                String SessionID = XmlReader.Value;
                                if (SessionID == null || SessionID.Trim() == "")
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_GAMESESSIONID_EMPTY);
                                    break;
                                }
                                else
                                {
                                    // CreateSession stores the trimmed value. Other commands
                                    // compare the trimmed reply against the stored ID.
                                    if (Command == "Logon.CreateSession")
                                    {
                                        // Later replies are compared against this trimmed value.
                                        // For example, " abc " is stored as "abc", and a later
                                        // reply of "abc " still matches.
                                        session.ID = SessionID.Trim();
                                    }
                                    else if (SessionID.Trim() != session.ID)
                                    {
                                        result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_GAMESESSIONID_MISMATCH);
                                        break;
                                    }
                                }

                            }
                            // Acts on session.CurrentPlayer rather than the player argument. The
                            // reset gives it an Anonymous type and replaces its social token with
                            // a new GUID in "N" form, which is 32 hex digits with no dashes.
                            if (Command == "Logon.Logoff" && session.CurrentPlayer.IsAnonymous ==false)
                            {
                                //logoff cloud with local storage account
                                session.CurrentPlayer.ID = "";
                                session.CurrentPlayer.AccountName = "";
                                session.CurrentPlayer.PlayerTicket = "";
                                session.CurrentPlayer.Title = "";
                                session.CurrentPlayer.Profile = null;
                                session.CurrentPlayer.Type = PrivacyLevel.Anonymous;
                                session.CurrentPlayer.SocialLoginSucessToken = System.Guid.NewGuid().ToString("N");

                                //remove all social contracts
                                session.CurrentPlayer.WritableSNSContracts.Clear();

                                //remove the social login token
                                ApplicationData.Current.LocalSettings.Values["SocialLoginSucessToken"] = "";
                            }

                        }
                        else if (XmlReader.Name == "Owner")
                        {

                            // An Owner without a Type attribute is treated as "Online".
                            String ownerTypeStr = XmlReader.GetAttribute("Type");
                            if (ownerTypeStr == null)
                            {
                                ownerTypeStr = "Online";
                            }

                            if (ownerTypeStr == "Online")
                            {
                                String playerTicket = "";
                                String isCurrentPlayer = XmlReader.GetAttribute("IsCurrentPlayer");
                                // A missing IsCurrentPlayer, or a value of "1" after trimming,
                                // means this owner is the current player. Any other value
                                // describes the session owner instead.
                                if (isCurrentPlayer == null || isCurrentPlayer.Trim()=="1")
                                {
                                    // A ticket is required and stored only for CreateSession,
                                    // Logon and CreateAccount. Other commands keep the ticket the
                                    // player already has.
                                    if (Command == "Logon.CreateSession" ||Command=="Logon.Logon" ||Command =="Logon.CreateAccount")
                                    {
                                        playerTicket = XmlReader.GetAttribute("PlayerTicket");
                                        if (playerTicket == null || playerTicket.Trim() == "")
                                        {
                                            result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_EMPTY_CURRENTPLAYER_TICKET);
                                            break;
                                        }
                                        else
                                        {
                                            player.PlayerTicket=playerTicket;
                                        }
                                    }

                                    String AccountName = XmlReader.GetAttribute("AccountName");
                                    // The account name check ignores surrounding spaces and case.
                                    // For example, " Player1" matches "player1". A null name on
                                    // either side fails with ACCOUNT_MIS_MATCH.
                                    if (AccountName != null && player.AccountName!=null && player.AccountName.Trim().ToLower() == AccountName.Trim().ToLower())
                                    {
                                        player.ID = XmlReader.GetAttribute("ID");
                                        player.Title = XmlReader.GetAttribute("Title");
                                        player.FeatureStates = ServiceState.Active;
                               
                                        String photoUrl = XmlReader.GetAttribute("PhotoUrl");
                                        if (photoUrl != null && photoUrl.Trim() != "")
                                        {
                                            player.Photo = ElviRix.Service.XImageManager.GetXImage(photoUrl);
                                        }

                                        // Only Logon sets the player's type to Normal;
                                        // CreateSession and CreateAccount leave the type
                                        // unchanged.
                                        if (Command == "Logon.Logon")
                                        {
                                            player.Type = PrivacyLevel.Normal;
                                        }
                                    }
                                    else
                                    {

                                        result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_ACCOUNT_MIS_MATCH);
                                        break;
                                    }

                                }
                                else
                                {
                                    String ownerID = XmlReader.GetAttribute("ID");
                                    String ownerAccountName = XmlReader.GetAttribute("Account");
                                    // For CreateSession, an existing owner with a non-blank ID and
                                    // account name is kept. Otherwise a new OnlinePlayer2 is built
                                    // from the ID, Account, Title and PhotoUrl attributes. Other
                                    // commands must match the stored owner exactly.
                                    if (Command == "Logon.CreateSession")
                                    {
                                        if (session.Owner != null && session.Owner.ID != null && session.Owner.AccountName != null && session.Owner.ID.Trim() != "" && session.Owner.AccountName.Trim() != "")
                                        {

                                        }
                                        else
                                        {
                                            IPlayer online = new OnlinePlayer2(ownerID, ownerAccountName);
                                            online.Title = XmlReader.GetAttribute("Title");
                                            String photoUrl = XmlReader.GetAttribute("PhotoUrl");
                                            if (photoUrl != null && photoUrl.Trim() != "")
                                            {
                                                online.Photo = ElviRix.Service.XImageManager.GetXImage(photoUrl);
                                            }
                                            session.Owner = online;

                                        }
                                    }
                                    else
                                    {
                                        if (session.Owner == null)
                                        {
                                            result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_NO_OWNER_IN_SESSION);
                                            break;
                                        }
                                        else
                                        {
                                            // The ID and account name are compared exactly, with
                                            // no trimming or case folding, unlike the
                                            // current-player check above.
                                            if (session.Owner.ID != ownerID)
                                            {
                                                result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_OWNER_ID_MISMATCH);
                                                break;
                                            }
                                            else if (session.Owner.AccountName != ownerAccountName)
                                            {
                                                result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_OWNER_ACCOUNT_NAME_MISMTACH);
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                            else if (ownerTypeStr == "Anonymous")
                            {
                                // Logon and CreateAccount must identify a real account, so an
                                // anonymous owner in their reply is an error.
                                if (Command=="Logon.Logon" || Command=="Logon.CreateAccount")
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_ANONYMOUS_LOGON);
                                    break;
                                }
                                // The IDs are compared case-insensitively. If the ID attribute or
                                // session.AnonymousID is null, ToLower throws, and the general
                                // catch below turns that into XML_UNKNOWN_EXCEPTION.
                                if (session.AnonymousID.ToLower() == XmlReader.GetAttribute("ID").ToLower())
                                {
                                    // The current player becomes an active anonymous player with a
                                    // blank account name and password.
                                    session.CurrentPlayer.AccountName = "";
                                    session.CurrentPlayer.Password = "";
                                    session.CurrentPlayer.FeatureStates = ServiceState.Active;
                                    session.CurrentPlayer.Type = PrivacyLevel.Anonymous;
                                }
                                else
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_ANONYMOUS_ID_MISMATCH);
                                    break;
                                }
                            }
                            else
                            {
                                // Any Type other than "Online" or "Anonymous" fails as
                                // UNKONW_TYPE_OWNER.
                                result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_UNKONW_TYPE_OWNER);
                                break;
                            }
                        }
                        else if (XmlReader.Name == "CurrentPlayer")
                        {
                            // A CurrentPlayer element is acted on only for Logon. Its account name
                            // must match exactly and case-sensitively, unlike the trimmed,
                            // case-insensitive check in the Owner branch.
                            if (Command == "Logon.Logon")
                            {
                                String playerTicket = XmlReader.GetAttribute("PlayerTicket");
                                if (playerTicket == null || playerTicket.Trim() == "")
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_NO_CURRENT_PLAYER);
                                    break;
                                }
                                if (player.AccountName == XmlReader.GetAttribute("AccountName"))
                                {
                                    player.ID = XmlReader.GetAttribute("ID");
                                    player.Title = XmlReader.GetAttribute("Title");
                                    player.FeatureStates = ServiceState.Active;
                                    player.PlayerTicket = playerTicket;
                                    player.Type = PrivacyLevel.Normal;
                                    String photoUrl = XmlReader.GetAttribute("PhotoUrl");
                                    if (photoUrl != null && photoUrl.Trim() != "")
                                    {
                                        player.Photo = ElviRix.Service.XImageManager.GetXImage(photoUrl);
                                    }
                                }
                                else
                                {
                                    result = ErrorHandler.MakeErrorResult(ErrorCode.LOGON_SERVICE_ACCOUNT_MIS_MATCH);
                                    break;
                                }

                            }
                        }
                    }
                }
            }
            catch (XmlException e)
            {
                // Each catch replaces result, which discards anything ErrorHandle wrote, but
                // session and player fields already set stay changed. XmlException covers
                // malformed XML, FormatException covers numeric attributes, and any other
                // exception becomes XML_UNKNOWN_EXCEPTION.
                result = ErrorHandler.MakeErrorResult(ErrorCode.XML_FORMAT_ERROR);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            catch (FormatException e)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.XML_WRONG_FORMAT);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            catch (Exception e)
            {
                result = ErrorHandler.MakeErrorResult(ErrorCode.XML_UNKNOWN_EXCEPTION);
                result.ErrorMessage = e.Message;
                result.InnerException = e;
            }
            // When no check fails, this is the same ProcessResult the caller passed in; otherwise
            // it is the error result that replaced it.
            return result;
        }

        #endregion
    }
}
