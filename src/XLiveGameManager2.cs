/*
 * XLiveGameManager2 keeps process-wide static state: the current game session, the secret key used
 * to create it and a language setting. CreateSession checks the key, builds a new OpenXGame,
 * stores it as CurrentSession and returns it. CurrentSession stays null until CreateSession
 * succeeds. Each call replaces the previous session, and AchievementItem objects keep any session
 * they captured before that.
 */
using System;
using System.Runtime.InteropServices;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Static(typeof(IXLiveGameManagerStatic), 589826u), Activatable(589826u), Windows.Foundation.Metadata.Version(589826u)]
    internal sealed class XLiveGameManager2 : IXLiveGameManagerClass
    {
        private static string m_SecretKey;
        private static OpenXGame m_CurrentSession;
        /// <summary>
        /// Defaults to English until LanguageSetting is set.
        /// </summary>
        private static Language m_LanguageSetting = Language.English;

        public static OpenXGame CurrentSession
        {
            get
            {
                return XLiveGameManager2.m_CurrentSession;
            }
        }

        public static Language LanguageSetting
        {
            get
            {
                return XLiveGameManager2.m_LanguageSetting;
            }
            [param: In]
            set
            {
                XLiveGameManager2.m_LanguageSetting = value;
            }
        }

        /// <summary>
        /// A key of only spaces is rejected like null, and then neither static field changes. The
        /// session is built before the key is stored, so if the OpenXGame constructor throws, both
        /// fields keep their old values.
        /// </summary>
        public static OpenXGame CreateSession([In] string SecretKey)
        {
            if (SecretKey == null || SecretKey.Trim() == "")
            {
                throw new NullReferenceException("SecretKey can not be null");
            }
            XLiveGameManager2.m_CurrentSession = new OpenXGame(SecretKey);
            XLiveGameManager2.m_SecretKey = SecretKey;
            return XLiveGameManager2.m_CurrentSession;
        }
    }
}
