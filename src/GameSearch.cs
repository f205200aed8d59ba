/*
 * Declares the public GameSearch runtime class, which supports async calls and paging. It is built
 * from a GameSession through IGameSearchFactory, and its static GameCategories list is exposed
 * through IGameSearchStatic.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(typeof(IGameSearchFactory), 589826u)]
    [Static(typeof(IGameSearchStatic), 589826u)]
    public sealed class GameSearch : IAsyncObject, IPaging, IGameSearchClass
    {
        public extern GameSearch([In] GameSession session);

        public static extern IVector<GameCategory> GameCategories
        {
            get;
        }
    }
}
