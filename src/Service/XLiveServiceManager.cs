/*
 * Hands out one shared instance per XLive service type, creating each on the first read of its
 * static property and returning the same object afterwards. All nine getters take the same lock,
 * so two threads reading a property at once cannot each construct an instance, and creation of
 * different services is serialized too. No member clears the fields, so an instance, once built,
 * lasts for the rest of the process.
 */
namespace ElviRix.Service
{
    /// <summary>
    /// This is a service for XLive. All the properties are XLive services instance.
    /// </summary>
    internal class XLiveServiceManager
    {
        #region Private Fields
        /// <summary>
        /// Each field stays null until its property is first read, and the getters are the only
        /// code that assigns them.
        /// </summary>
        private static LoginService m_LoginService;
        private static LeaderboardService m_LeaderboardService;
        private static GameService m_GameService;
        private static AchievementService m_AchievementService;
        private static PlayerService m_PlayerService;
        private static FriendsService m_FriendsService;
        private static AnnouncementService m_AnnouncementService;
        private static SocialService socialService;
        private static TimeService timeService;
        /// <summary>
        /// Taken by every property below, so concurrent first reads build one instance only.
        /// </summary>
        private static readonly object m_Lock = new object();
        #endregion Private Fields
        #region Public Properies
        public static LoginService LoginService
        {
            // The null check and the assignment both sit inside the lock, because checking outside
            // it would let two callers both see null and build two instances. Every read still
            // takes the lock, even once the instance exists.
            get { lock (m_Lock) { if (m_LoginService == null) { m_LoginService = new LoginService(); } return m_LoginService; } }
        }
        public static LeaderboardService LeaderboardService
        {
            get { lock (m_Lock) { if (m_LeaderboardService == null) { m_LeaderboardService = new LeaderboardService(); } return m_LeaderboardService; } }
        }
        public static GameService GameService
        {
            get { lock (m_Lock) { if (m_GameService == null) { m_GameService = new GameService(); } return m_GameService; } }
        }
        public static AchievementService AchievementService
        {
            get { lock (m_Lock) { if (m_AchievementService == null) { m_AchievementService = new AchievementService(); } return m_AchievementService; } }
        }
        public static PlayerService PlayerService
        {
            get { lock (m_Lock) { if (m_PlayerService == null) { m_PlayerService = new PlayerService(); } return m_PlayerService; } }
        }
        public static FriendsService FriendsService
        {
            get { lock (m_Lock) { if (m_FriendsService == null) { m_FriendsService = new FriendsService(); } return m_FriendsService; } }
        }

        public static AnnouncementService AnnouncementService
        {
            get { lock (m_Lock) { if (m_AnnouncementService == null) { m_AnnouncementService = new AnnouncementService(); } return m_AnnouncementService; } }
        }
        public static SocialService SocialService
        {
            // Same lazy, locked pattern, backed by the socialService field.
            get { lock (m_Lock) { if (socialService == null) { socialService = new SocialService(); } return socialService; } }
        }
        public static TimeService TimeService
        {
            get { lock (m_Lock) { if(timeService == null) { timeService = new TimeService(); } return timeService; } }
        }
        #endregion
    }
}
