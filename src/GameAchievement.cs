/*
 * Declares the public GameAchievement runtime class, which supports async calls and paging. It is
 * built from a GameSession through IGameAchievementFactory, and its constructor is extern.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(typeof(IGameAchievementFactory), 589826u)]
    public sealed class GameAchievement : IAsyncObject, IPaging, IGameAchievementClass
    {
        public extern GameAchievement([In] GameSession session);
    }
}
