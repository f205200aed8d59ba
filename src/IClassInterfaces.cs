/*
 * Declares the empty interfaces that the library's Windows Runtime classes list as bases, as
 * GameSession does with IAsyncObject and IGameSessionClass; IPlayer and IGame also extend
 * IAsyncObject. None of them has a member, so listing one adds nothing a class must implement, and
 * it only changes what casts and is/as tests see. Because they are internal, code outside this
 * assembly cannot name them, so it cannot cast a public class such as GameSession to any of them.
 */
namespace ElviRix
{
    /// <summary>
    /// The Windows Runtime class, factory and static interfaces that the classes name in their
    /// bases and attributes. The members are reached through the classes themselves.
    /// </summary>
    internal interface IAsyncObject { }
    internal interface IPaging { }
    internal interface IAchievementClass { }
    internal interface IAnnouncementClass { }
    internal interface IAnnouncementItemClass { }
    internal interface IAsyncProcessResultClass { }
    internal interface IGameAchievementClass { }
    internal interface IGameCategoryClass { }
    internal interface IGameProfileClass { }
    internal interface IGameSearchClass { }
    internal interface IGameSessionClass { }
    internal interface ILeaderboardClass { }
    internal interface ILeaderboardFactory { }
    internal interface ILeaderboardProfileClass { }
    internal interface ILeaderboardProfileStatic { }
    internal interface IMyGameClass { }
    internal interface IMyGameFactory { }
    internal interface IMyPlayerClass { }
    internal interface IMyPlayerFactory { }
    internal interface IOnlinePlayerFactory { }
    internal interface IPlayerProfileClass { }
    internal interface IPlayerProfileFactory { }
    internal interface IScoreClass { }
    internal interface ISNSContractClass { }
    internal interface ISNSProviderClass { }
    internal interface ITimeSynchronizationClass { }
    internal interface IXImageClass { }
    internal interface IXImageFactory { }
    internal interface IXLiveGameManagerClass { }
    internal interface IXLiveGameManagerStatic { }
    internal interface IXLiveVersionClass { }
    internal interface IXLiveVersionStatic { }
}
