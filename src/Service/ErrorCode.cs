/*
 * Maps each service's own error names onto ErrorHandler's constants, in three classes of int
 * constants and one enum. Every entry is an alias of an ErrorHandler constant rather than a new
 * number, so the value a service reports is the one ErrorHandler defines. A change to a value in
 * ErrorHandler reaches every alias of it, and several names can share one value.
 */
namespace ElviRix.Service
{
    /// <summary>
    /// The codes that LoginService and PlayerService report, under their own names. Each equals
    /// ErrorHandler's code of the same meaning, so MakeErrorResult reports it with its message.
    /// </summary>
    internal class ErrorCode
    {
        /// <summary>
        /// The first ten entries repeat the pattern of the first five in ErrorCodes and
        /// XLiveResult: XML_FORMAT_ERROR, a null-sender code, XML_DOCUMENT_ERROR, FORMAT_ERROR,
        /// NORMAL_ERROR. Here each step has two names, so WRONG_ARGUMENT_TYPE and BADRESULT, for
        /// example, report the same number, and the code alone cannot tell which was raised.
        /// </summary>
        public const int WRONG_ARGUMENT_TYPE = ErrorHandler.XML_FORMAT_ERROR;
        public const int BADRESULT = ErrorHandler.XML_FORMAT_ERROR;
        public const int SESSION_NULL = ErrorHandler.CAN_NOT_GET_GAMESESSION;
        public const int PLAYER_NULL = ErrorHandler.CAN_NOT_GET_PLAYER;
        public const int PARSE_ERROR = ErrorHandler.CAN_NOT_GET_PLAYER;
        /// <summary>
        /// ErrorCode.XML_FORMAT_ERROR is not ErrorHandler.XML_FORMAT_ERROR, because it carries
        /// XML_DOCUMENT_ERROR's value. Qualify the class whenever either name is written.
        /// </summary>
        public const int XML_FORMAT_ERROR = ErrorHandler.XML_DOCUMENT_ERROR;
        public const int XML_PARSE_ERROR = ErrorHandler.XML_DOCUMENT_ERROR;
        public const int XML_WRONG_FORMAT = ErrorHandler.FORMAT_ERROR;
        public const int XML_BAD_RESULT = ErrorHandler.FORMAT_ERROR;
        public const int XML_UNKNOWN_EXCEPTION = ErrorHandler.NORMAL_ERROR;
        public const int XML_UNKNOW = ErrorHandler.NORMAL_ERROR;

        /// <summary>
        /// Each logon name refers to a different ErrorHandler constant, unlike the paired entries
        /// above.
        /// </summary>
        public const int LOGON_SERVICE_GAMEID_EMPTY = ErrorHandler.GAMEID_IS_NULL;
        public const int LOGON_SERVICE_UNKNOWN_GAMESESSION_STATES = ErrorHandler.UNKNOW_FEATURE_STATES;
        public const int LOGON_SERVICE_GAMESESSIONID_EMPTY = ErrorHandler.GAMESESSION_ID_IS_NULL;
        public const int LOGON_SERVICE_ACCOUNT_MIS_MATCH = ErrorHandler.GAMESESSION_CURRENTPLAYER_NO_SANME;
        public const int LOGON_SERVICE_ANONYMOUS_ID_MISMATCH = ErrorHandler.GAMESESSION_ANONYMOUSID_NO_SANME;
        public const int LOGON_SERVICE_UNKONW_TYPE_OWNER = ErrorHandler.UNKNOW_PLAYER_TYPE;
        public const int LOGON_SERVICE_GAMEID_MISMATCH = ErrorHandler.GAMESESSION_GAMEID_NO_SANME;
        public const int LOGON_SERVICE_GAMESESSION_CLOSED = ErrorHandler.GAMESESSION_NOT_ACTIVE_STATE;
        public const int LOGON_SERVICE_GAMESESSIONID_MISMATCH = ErrorHandler.GAMESESSION_NO_SANME;
        public const int LOGON_SERVICE_ANONYMOUS_LOGON = ErrorHandler.GAMESESSION_CURRENTPLAYER_REALLY_ANONYMOUS;
        public const int LOGON_SERVICE_EMPTY_CURRENTPLAYER_TICKET = ErrorHandler.CURRENT_PLAYER_TICKET_IS_NULL;
        public const int LOGON_SERVICE_NO_OWNER_IN_SESSION = ErrorHandler.GAMERSSION_OWNER_NULL;
        public const int LOGON_SERVICE_OWNER_ID_MISMATCH = ErrorHandler.GAMERSSION_OWNER_ID_NO_SANME;
        public const int LOGON_SERVICE_OWNER_ACCOUNT_NAME_MISMTACH = ErrorHandler.GAMERSSION_OWNER_ACCOUNT_NAME_NO_SANME;
        public const int LOGON_SERVICE_NO_CURRENT_PLAYER = ErrorHandler.OWNER_TICKET_IS_NULL;
        public const int LOGON_SERVICE_SESSION_TIMEOUT = ErrorHandler.GAMERSSION_STATUS_IS_ACTIVE_OR_START;

        public const int MISS_PROFILE_ID = ErrorHandler.PLAYER_PROFILE_ID_IS_NULL;
        public const int MISS_PROFILE_STATE = ErrorHandler.PLAYER_PROFILE_STATUS_IS_INVALID;
        public const int MISS_PROFILE = ErrorHandler.CAN_NOT_GET_PLAYER_PROFILE;
        public const int MISS_PLAYER_ID = ErrorHandler.PLAYER_FRIENDS_ID_IS_NULL;
        public const int NO_MATCH_MY_ID = ErrorHandler.PLAYER_ACHIEVEMENTS_ID_NO_SANME;
        public const int MISS_GAME_ID = ErrorHandler.PLAYER_GAME_ID_IS_NULL;
        public const int MISS_SCORE_ID = ErrorHandler.PLAYER_GAME_LEADERBOARD_IS_NULL;
    }

    /// <summary>
    /// The codes that GameService reports, under its own names.
    /// </summary>
    internal class ErrorCodes
    {
        /// <summary>
        /// GameService has one name for each step of the shared pattern, followed by codes for the
        /// fields and items it checks in a reply.
        /// </summary>
        public const int XLiveError_EmptyResponseData = ErrorHandler.XML_FORMAT_ERROR;
        public const int XLiveError_NullSender = ErrorHandler.CAN_NOT_GET_GAMESESSION;
        public const int XLiveError_ResponseDataFormatError = ErrorHandler.XML_DOCUMENT_ERROR;
        public const int XLiveError_BadXLiveResponseDataFormat = ErrorHandler.FORMAT_ERROR;
        public const int XLiveError_UnknowError = ErrorHandler.NORMAL_ERROR;
        public const int XLiveError_InvalidPlayerID = ErrorHandler.ONLINEPLAYER_ID_NULL;
        public const int XLiveError_InvalidPlayerAccount = ErrorHandler.ONLINEPLAYER_ACCOUNT_NAME_NULL;
        public const int XLiveError_InvalidOnlineState = ErrorHandler.ONLINEPLAYER_STATUS_INVALID;
        public const int XLiveError_InvalidFollowState = ErrorHandler.PLAYER_PROFILE_FOLLOWSTATUS_IS_INVALID;
        public const int XLiveError_InvalidLeaderboardID = ErrorHandler.LEADERBOARDID_NAME_IS_NULL;
        public const int XLiveError_EmptyLeaderboardDataType = ErrorHandler.LEADERBOARD_DATATYPE_IS_NULL_WHEN_GETLEADERBOARDS;
        public const int XLiveError_UnknownLeaderboardDataType = ErrorHandler.LEADERBOARD_DATATYPE_ERROR_WHEN_GETLEADERBOARDS;
        public const int XLiveError_InvalidGameItem = ErrorHandler.GAMEID_NAME_IS_NULL_WHEN_GETGAMELIST;
    }

    /// <summary>
    /// The codes that LeaderboardService reports, under its own names.
    /// </summary>
    internal class XLiveResult
    {
        public const int InvalidParameter = ErrorHandler.XML_FORMAT_ERROR;
        /// <summary>
        /// This is the only step where the three classes differ: a missing sender here is
        /// LEADERBOARD_IS_NULL, whereas ErrorCodes, ErrorCode and ErrorCodeValue use
        /// CAN_NOT_GET_GAMESESSION.
        /// </summary>
        public const int InvalidSender = ErrorHandler.LEADERBOARD_IS_NULL;
        public const int XmlParserError = ErrorHandler.XML_DOCUMENT_ERROR;
        public const int XmlValueDifferent = ErrorHandler.FORMAT_ERROR;
        public const int XmlParseFailed = ErrorHandler.NORMAL_ERROR;
        public const int NoLeaderboardID = ErrorHandler.LEADERBOARD_ID_NULL_WHEN_SUBMITSCORE;
        public const int NotMatchingLeaderboardID = ErrorHandler.LEADERBOARD_ID_NO_SANME_WHEN_SUBMITSCORE;
    }

    /// <summary>
    /// The codes that SocialService and TimeService report; the callers cast them to int.
    /// </summary>
    internal enum ErrorCodeValue
    {
        /// <summary>
        /// The enum members take their values from the int constants, so
        /// (int)ErrorCodeValue.NullInput equals ErrorHandler.CAN_NOT_GET_GAMESESSION.
        /// SystemParsingFailed uses XML_LINQ_PARSE_FAIL, which none of the three classes above
        /// uses.
        /// </summary>
        NullInput = ErrorHandler.CAN_NOT_GET_GAMESESSION,
        InvalidResultOfInput = ErrorHandler.XML_FORMAT_ERROR,
        SystemParsingFailed = ErrorHandler.XML_LINQ_PARSE_FAIL
    }
}
