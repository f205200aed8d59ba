/*
 * WinRT factory interfaces, one for each runtime class that takes constructor arguments. Each is
 * ExclusiveTo its class and has a fixed interface GUID. The Activatable attributes on those
 * classes name these factories, so a call such as new Achievement(session, key) maps to
 * CreateAchievement.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.ExclusiveTo(typeof(Achievement))]
    [Windows.Foundation.Metadata.Version(589826u), Windows.Foundation.Metadata.Guid(2382357000u, 24426, 23300, 76, 248, 194, 105, 218, 27, 172, 223)]
    internal interface IAchievementFactory
    {
        Achievement CreateAchievement([In] GameSession session, [In] string AchievementKey);
    }

    [Windows.Foundation.Metadata.ExclusiveTo(typeof(Announcement))]
    [Windows.Foundation.Metadata.Version(589826u), Windows.Foundation.Metadata.Guid(1763227350u, 58849, 22716, 106, 5, 127, 90, 196, 149, 105, 244)]
    internal interface IAnnouncementFactory
    {
        Announcement CreateAnnouncement([In] GameSession session);
    }

    /// <summary>
    /// Not a factory but the static interface behind AsyncProcessResult.SuccessResult, named by its
    /// Static attribute.
    /// </summary>
    [Windows.Foundation.Metadata.ExclusiveTo(typeof(AsyncProcessResult))]
    [Windows.Foundation.Metadata.Version(589826u), Windows.Foundation.Metadata.Guid(3793816818u, 51983, 22125, 114, 116, 84, 31, 229, 123, 224, 17)]
    internal interface IAsyncProcessResultStatic
    {
        AsyncProcessResult SuccessResult { get; }
    }

    [Windows.Foundation.Metadata.ExclusiveTo(typeof(GameAchievement))]
    [Windows.Foundation.Metadata.Version(589826u), Windows.Foundation.Metadata.Guid(297941096u, 8723, 20559, 90, 203, 83, 250, 140, 101, 212, 84)]
    internal interface IGameAchievementFactory
    {
        GameAchievement CreateGameAchievement([In] GameSession session);
    }

    [Windows.Foundation.Metadata.ExclusiveTo(typeof(GameSearch))]
    [Windows.Foundation.Metadata.Version(589826u), Windows.Foundation.Metadata.Guid(2833679534u, 15453, 24138, 104, 10, 107, 194, 84, 153, 181, 103)]
    internal interface IGameSearchFactory
    {
        GameSearch CreateGameSearch([In] GameSession session);
    }
}
