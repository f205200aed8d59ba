/*
 * Defines the numeric error codes used by the services and maps each to a message through a
 * dictionary filled once by the static constructor. MakeErrorResult turns a code into a
 * ProcessResult carrying that code and its message. IsNetworkError treats codes below FIRST_ERROR
 * as transport failures, and XLiveService.ProcessResult uses that test to skip parsing. Above the
 * network range, codes are grouped in blocks 256 apart, starting at 4096 for common errors.
 */
using System.Collections.Generic;
namespace ElviRix.Service
{
    /// <summary>
    /// this object can not be directly used in anywhere
    /// </summary>
    internal class ErrorHandler
    {
        /// <summary>
        /// Zero means success; MakeErrorResult never copies it into a result, because it accepts
        /// only codes above NO_ERROR.
        /// </summary>
        public const int NO_ERROR = 0;
        /// <summary>
        /// This value lies far above every other code and outside the network range, so
        /// IsNetworkError returns false for it.
        /// </summary>
        public const int UNKNOW = 16777215;

        /// <summary>
        /// FirstError (1) and FIRST_ERROR (768) are different codes: 1 is the first network error,
        /// while 768 is the exclusive upper bound that IsNetworkError uses.
        /// </summary>
        public const int FirstError = 1;
        public const int NETWORK_INVALID = 2;
        /// <summary>
        /// Uses the HTTP status number directly as the code. At 404 it falls inside the network
        /// range of 1 to 767, so a not-found reply counts as a network error and parsing is
        /// skipped.
        /// </summary>
        public const int HTTP_RQUEST_NOT_FOUND = 404;
        public const int FIRST_ERROR = 768;

        /// <summary>
        /// XML_DOCUMENT_ERROR is used when XmlReader throws, and XML_FORMAT_ERROR when the reply
        /// handed to a parser is not a string.
        /// </summary>
        public const int XML_DOCUMENT_ERROR = 4096;
        public const int XML_FORMAT_ERROR = 4097;
        public const int CAN_NOT_GET_GAMESESSION = 4098;
        public const int CAN_NOT_GET_PLAYER = 4099;
        public const int MOCK_IMAGE_URL_EXCEPTION = 4100;
        public const int HTTP_IMAGE_URL_EXCEPTION = 4101;
        public const int MOCK_IMAGE_URL_FILE_NOT_FOUND = 4102;
        public const int GAME_SESSION_INVALID = 4103;
        public const int NORMAL_ERROR = 4104;
        public const int FORMAT_ERROR = 4105;
        public const int VALUE_IS_NULL = 4106;

        /// <summary>
        /// Game and session errors start a new block at 4352, 256 above the common block.
        /// </summary>
        public const int GAMEID_IS_NULL = 4352;
        public const int UNKNOW_FEATURE_STATES = 4353;
        public const int GAMESESSION_ID_IS_NULL = 4354;
        public const int GAMESESSION_CURRENTPLAYER_NO_SANME = 4355;
        public const int GAMESESSION_ANONYMOUSID_NO_SANME = 4356;
        public const int UNKNOW_PLAYER_TYPE = 4357;
        public const int GAMESESSION_GAMEID_NO_SANME = 4358;
        public const int GAMESESSION_NOT_ACTIVE_STATE = 4359;
        public const int GAMESESSION_NO_SANME = 4360;
        public const int GAMESESSION_CURRENTPLAYER_REALLY_ANONYMOUS = 4361;
        public const int CURRENT_PLAYER_TICKET_IS_NULL = 4362;
        public const int GAMERSSION_OWNER_NULL = 4363;
        public const int GAMERSSION_OWNER_ID_NO_SANME = 4364;
        public const int GAMERSSION_OWNER_ACCOUNT_NAME_NO_SANME = 4365;
        public const int OWNER_TICKET_IS_NULL = 4366;
        public const int GAMERSSION_STATUS_IS_ACTIVE_OR_START = 4367;
        public const int GAMERSSION_PNURI_FAILED = 4368;
        public const int XML_REGISTER_PNURI_FAILED = 4369;
        public const int XML_PARSE_REGISTER_PNURI_FAILED = 4370;
        public const int SNS_CAN_NOT_GET_LOGIN_RESULT = 4371;

        /// <summary>
        /// Leaderboard errors use the block at 4608, and leaderboard score submission errors use
        /// the next block at 4864.
        /// </summary>
        public const int LEADERBOARDID_NAME_IS_NULL = 4608;
        public const int ONLINEPLAYER_ID_NULL = 4609;
        public const int ONLINEPLAYER_ACCOUNT_NAME_NULL = 4610;
        public const int ONLINEPLAYER_STATUS_INVALID = 4611;
        public const int LEADERBOARD_DATATYPE_IS_NULL_WHEN_GETLEADERBOARDS = 4612;
        public const int LEADERBOARD_DATATYPE_ERROR_WHEN_GETLEADERBOARDS = 4613;
        public const int GAMEID_NAME_IS_NULL_WHEN_GETGAMELIST = 4614;

        public const int LEADERBOARD_IS_NULL = 4864;
        public const int LEADERBOARD_ID_NULL_WHEN_SUBMITSCORE = 4865;
        public const int LEADERBOARD_ID_NO_SANME_WHEN_SUBMITSCORE = 4866;

        /// <summary>
        /// The achievement parsers use these two codes: CAN_NO_GET_ACHIEVEMENT when the transport's
        /// Sender is not an AchievementItem, and PROFILE_ID_NO_SANME when the profile reply's ID
        /// differs from the local one.
        /// </summary>
        public const int CAN_NO_GET_ACHIEVEMENT = 5120;
        public const int PROFILE_ID_NO_SANME = 5121;

        public const int PLAYER_GAME_ID_IS_NULL = 5376;
        public const int PLAYER_GAMESCORE_ID_IS_NULL = 5377;
        public const int PLAYER_GAME_LEADERBOARD_IS_NULL = 5378;
        public const int PLAYER_FRIENDS_ID_IS_NULL = 5379;
        public const int PLAYER_ACHIEVEMENTS_ID_IS_NULL = 5380;
        public const int PLAYER_ACHIEVEMENTS_ID_NO_SANME = 5381;
        public const int PLAYER_ACHIEVEMENTS_ACCOUNT_NAME_NO_SANME = 5382;
        public const int PLAYER_PROFILE_ID_IS_NULL = 5383;
        public const int PLAYER_PROFILE_STATUS_IS_INVALID = 5384;
        public const int PLAYER_PROFILE_FOLLOWSTATUS_IS_INVALID = 5385;
        public const int CAN_NOT_GET_PLAYER_PROFILE = 5386;
        public const int UPLOAD_URL_OR_PHOTO_IS_NULL = 5387;
        public const int CANNOT_CREATE_POST_HTTPREQUEST_WHEN_UPLOAD_PHOTO = 5388;
        public const int POSTSTREAM_DATAS_IS_NULL_WHEN_UPLOAD_PHOTO = 5389;
        public const int UPLOAD_PLAYER_PHOTO_FAIL = 5390;

        /// <summary>
        /// News errors begin at 5632. LAST_ERROR (5888) maps to an empty message, like FIRST_ERROR.
        /// </summary>
        public const int NEWS_CAN_NOT_GET_PLAYER = 5632;
        public const int PLAYER_STATUS_IS_INVALID = 5633;
        public const int NEWS_PUBLISHER_STATUS_INVALID = 5634;
        public const int CAN_NOT_GET_NEWS = 5635;
        public const int CAN_NOT_FOLLOW_WITH_ANONYMOUS = 5636;
        public const int XML_LINQ_PARSE_FAIL = 5637;
        public const int SERVER_STATUS_FAILED = 5638;
        public const int LAST_ERROR = 5888;

        /// <summary>
        /// Announcement and social-network provider codes take further blocks, at 6144 and 6401.
        /// </summary>
        public const int CAN_NOT_GET_ANNOUNCEMENT = 6144;

        public const int SNS_CAN_NOT_GET_PROVIDERS = 6401;

        /// <summary>
        /// The code that AchievementPager reports for a session without ID.
        /// </summary>
        public static class XOSError
        {
            /// <summary>
            /// This is an alias, not a new code: it equals GAME_SESSION_INVALID (4103), so
            /// MakeErrorResult gives it that code's message and it needs no dictionary entry of its
            /// own.
            /// </summary>
            public const int ErrorClosedSession = GAME_SESSION_INVALID;
        }

        /// <summary>
        /// Returns true only for 1 to 767. NETWORK_INVALID (2) and HTTP_RQUEST_NOT_FOUND (404)
        /// qualify, while FIRST_ERROR (768), zero and negative codes do not.
        /// </summary>
        public static bool IsNetworkError(int ErrorCode)
        {
            return (ErrorCode > NO_ERROR && ErrorCode < FIRST_ERROR);
        }

        /// <summary>
        /// Builds a fresh ProcessResult for a code. The code and message are set only when the code
        /// is positive and registered; an unknown code such as 9999, or NO_ERROR, returns the
        /// result as constructed.
        /// </summary>
        public static ProcessResult MakeErrorResult(int ErrorCode)
        {
            string p_str;
            // TryGetValue leaves p_str null for an unregistered code, and the check below tests
            // for that.
            m_ErrorList.TryGetValue(ErrorCode, out p_str);
            var result = new ProcessResult();
            // Codes mapped to an empty string, FIRST_ERROR and LAST_ERROR, pass this test and
            // produce a result with the code set and an empty message.
            if (ErrorCode > NO_ERROR && p_str != null)
            {
                result.ErrorCode = ErrorCode;
                result.ErrorMessage = p_str;
            }
            return result;
        }
            
        /// <summary>
        /// Filled by the static constructor and read by MakeErrorResult; no shown code changes it
        /// afterwards.
        /// </summary>
        private static Dictionary<int, string> m_ErrorList;
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so every code added must be distinct. A
        /// duplicate would make the type initializer fail and leave ErrorHandler unusable.
        /// </summary>
        static ErrorHandler()
        {
            m_ErrorList = new Dictionary<int, string>();
            // MakeErrorResult never returns this entry, because it rejects zero before using the
            // message.
            m_ErrorList.Add(NO_ERROR, "");
            m_ErrorList.Add(UNKNOW, "Unknow type error");
            
            #region Net Error
            m_ErrorList.Add(FirstError, "Http Rquest Error.");
            m_ErrorList.Add(NETWORK_INVALID, "Network is invalid.");
            m_ErrorList.Add(HTTP_RQUEST_NOT_FOUND, 
                "Http Request Error. HttpStatusCode is NotFound(404), the requested resource does not exist on the server.");

            // The empty messages here and for LAST_ERROR still count as registered.
            m_ErrorList.Add(FIRST_ERROR, "");

            #endregion Net Error

            #region common error
            m_ErrorList.Add(XML_DOCUMENT_ERROR, "XML format error");
            m_ErrorList.Add(XML_FORMAT_ERROR, "Can not get the target instances of Text format");
            m_ErrorList.Add(CAN_NOT_GET_GAMESESSION, "Can not get Game session from Transport instances");
            m_ErrorList.Add(CAN_NOT_GET_PLAYER, "Can not get Player from Transport instances");
            m_ErrorList.Add(MOCK_IMAGE_URL_EXCEPTION, "Can not get image from Mock Transport instances");
            m_ErrorList.Add(HTTP_IMAGE_URL_EXCEPTION, "Can not get image from Http Transport instances");
            m_ErrorList.Add(MOCK_IMAGE_URL_FILE_NOT_FOUND, "FileNotFoundException from Mock Transport");
            // This message also serves XOSError.ErrorClosedSession, which has the same value.
            m_ErrorList.Add(GAME_SESSION_INVALID, "Game Session is Invalid");
            m_ErrorList.Add(NORMAL_ERROR, "Exception Error");
            m_ErrorList.Add(FORMAT_ERROR, "Format Exception Error");
            m_ErrorList.Add(VALUE_IS_NULL, "Can not get non-null value from XML node");
            #endregion 

            #region Game Error
            m_ErrorList.Add(GAMEID_IS_NULL, "Game ID is null");
            m_ErrorList.Add(UNKNOW_FEATURE_STATES, "Unknow Feature States");
            m_ErrorList.Add(GAMESESSION_ID_IS_NULL, "Game Session ID is null");
            m_ErrorList.Add(GAMESESSION_CURRENTPLAYER_NO_SANME, "Account name on server is not same with local player");
            m_ErrorList.Add(GAMESESSION_ANONYMOUSID_NO_SANME, "Anonymous ID of Session is not same with local Anonymous");
            m_ErrorList.Add(UNKNOW_PLAYER_TYPE, "Unknow Player type");
            m_ErrorList.Add(GAMESESSION_GAMEID_NO_SANME, "Game ID of Session is not same with local object");
            m_ErrorList.Add(GAMESESSION_NOT_ACTIVE_STATE, "Game session is not on active state");
            m_ErrorList.Add(GAMESESSION_NO_SANME, "Game session is not same with local system");
            m_ErrorList.Add(GAMESESSION_CURRENTPLAYER_REALLY_ANONYMOUS, "Logon or Crate Account Fail, Game session owner still is Anonymous");
            m_ErrorList.Add(CURRENT_PLAYER_TICKET_IS_NULL, "Can not get the Player Ticket from Owner player");
            m_ErrorList.Add(GAMERSSION_OWNER_NULL, "The Owner of Game Session Can not be null");
            m_ErrorList.Add(GAMERSSION_OWNER_ID_NO_SANME, "The Owner of ID on server is not same with local owner player");
            m_ErrorList.Add(GAMERSSION_OWNER_ACCOUNT_NAME_NO_SANME, "The Owner of Account name on server is not same with local owner player");
            m_ErrorList.Add(OWNER_TICKET_IS_NULL, "Can not get the Player Ticket from current player");
            m_ErrorList.Add(GAMERSSION_STATUS_IS_ACTIVE_OR_START, "Game session states is Active or Start when CloseSession completed");
            m_ErrorList.Add(GAMERSSION_PNURI_FAILED, "Register PushNotificationUri failed, Game session is not Valid");
            m_ErrorList.Add(XML_REGISTER_PNURI_FAILED, "Register PushNotificationUri failed");
            m_ErrorList.Add(XML_PARSE_REGISTER_PNURI_FAILED, "Register PushNotificationUri failed, XML parse failed");
            m_ErrorList.Add(SNS_CAN_NOT_GET_LOGIN_RESULT, "Can not get the social login result");
            #endregion

            #region LeaderBoard Error
            m_ErrorList.Add(LEADERBOARDID_NAME_IS_NULL, "Leaderboard ID and Title can not be null");
            m_ErrorList.Add(ONLINEPLAYER_ID_NULL, "Online player ID can not be null");
            m_ErrorList.Add(ONLINEPLAYER_ACCOUNT_NAME_NULL, "The account name of online player can not be null");
            m_ErrorList.Add(ONLINEPLAYER_STATUS_INVALID, "Get the invalid state of online player");
            m_ErrorList.Add(LEADERBOARD_DATATYPE_IS_NULL_WHEN_GETLEADERBOARDS, "Can not get Leaderboard DataType from get Leaderboards");
            m_ErrorList.Add(LEADERBOARD_DATATYPE_ERROR_WHEN_GETLEADERBOARDS, "Invalid Leaderboard DataType from get Leaderboards");
            m_ErrorList.Add(GAMEID_NAME_IS_NULL_WHEN_GETGAMELIST, "Game ID and Name can not be null when get game list");
            #endregion

            #region LeaderBoardService Error
            m_ErrorList.Add(LEADERBOARD_IS_NULL, "Leaderboard instance can not be null");
            m_ErrorList.Add(LEADERBOARD_ID_NULL_WHEN_SUBMITSCORE, "Leaderboard ID can not be null when submit score");
            m_ErrorList.Add(LEADERBOARD_ID_NO_SANME_WHEN_SUBMITSCORE, "Leaderboard ID is not same with local system when submit score");
            #endregion

            #region Achievement Error
            m_ErrorList.Add(CAN_NO_GET_ACHIEVEMENT, "Can not get achievement from Transport instances");
            m_ErrorList.Add(PROFILE_ID_NO_SANME, "The achievement ID is not same with profile id");
            #endregion

            #region Social Error
            m_ErrorList.Add(PLAYER_GAME_ID_IS_NULL, "The ID or Name of player's game can not be null");
            m_ErrorList.Add(PLAYER_GAMESCORE_ID_IS_NULL, "The Game ID or Game Name of player's score can not be null");
            m_ErrorList.Add(PLAYER_GAME_LEADERBOARD_IS_NULL, "The Leaderboard of player's score can not be null");
            m_ErrorList.Add(PLAYER_FRIENDS_ID_IS_NULL, "The ID of Firends can not be null");
            m_ErrorList.Add(PLAYER_ACHIEVEMENTS_ID_IS_NULL, "The Player ID and Account Name of My Achievements can not be null");
            m_ErrorList.Add(PLAYER_ACHIEVEMENTS_ID_NO_SANME, "The Player ID of My Achievements is not same with local player");
            m_ErrorList.Add(PLAYER_ACHIEVEMENTS_ACCOUNT_NAME_NO_SANME, "The Player Account Name of My Achievements is not same with local player");
            m_ErrorList.Add(PLAYER_PROFILE_ID_IS_NULL, "The ID of Player Profile can not be null");
            m_ErrorList.Add(PLAYER_PROFILE_STATUS_IS_INVALID, "Get the invalid online state of Player Profile");
            m_ErrorList.Add(PLAYER_PROFILE_FOLLOWSTATUS_IS_INVALID, "Get the invalid Follow state of Player Profile");
            m_ErrorList.Add(CAN_NOT_GET_PLAYER_PROFILE, "Can not get Player Profile");
            m_ErrorList.Add(UPLOAD_URL_OR_PHOTO_IS_NULL, "Url or Photo is null when upload a Player photo.");
            m_ErrorList.Add(CANNOT_CREATE_POST_HTTPREQUEST_WHEN_UPLOAD_PHOTO, "Can not create a POST http request when upload a Player photo.");
            m_ErrorList.Add(POSTSTREAM_DATAS_IS_NULL_WHEN_UPLOAD_PHOTO, "POST Stream or Upload datas is null when upload a Player photo.");
            m_ErrorList.Add(UPLOAD_PLAYER_PHOTO_FAIL, "Upload Player photo Failed.");
            #endregion

            #region News Error
            m_ErrorList.Add(NEWS_CAN_NOT_GET_PLAYER, "Can not get Player from Transport instances");
            m_ErrorList.Add(PLAYER_STATUS_IS_INVALID, "Get the invalid Follow state of Player in Follow Method");
            m_ErrorList.Add(NEWS_PUBLISHER_STATUS_INVALID, "Get the invalid online state of News Publisher");
            m_ErrorList.Add(CAN_NOT_GET_NEWS, "Can not get XNews from Transport instances");
            m_ErrorList.Add(CAN_NOT_FOLLOW_WITH_ANONYMOUS, "Can not follow with Anonymous Player");
            m_ErrorList.Add(XML_LINQ_PARSE_FAIL, "XML LINQ Parse XML Failed");
            m_ErrorList.Add(SERVER_STATUS_FAILED, "Server Method failed");
            #endregion
            m_ErrorList.Add(LAST_ERROR, "");

            #region Announcement
            m_ErrorList.Add(CAN_NOT_GET_ANNOUNCEMENT, "Can not get Announcement from Transport instances");
            #endregion

            #region SNS Error
            // A new code works with MakeErrorResult only once it has an entry here; without one,
            // the result carries neither code nor message.
            m_ErrorList.Add(SNS_CAN_NOT_GET_PROVIDERS, "Can not get the social network providers");
            #endregion
        }
    }
}
