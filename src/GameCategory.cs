/*
 * Declares the public GameCategory runtime class with an extern parameterless constructor.
 * GameSearch.GameCategories returns a vector of these.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(589826u)]
    public sealed class GameCategory : IGameCategoryClass
    {
        public extern GameCategory();
    }
}
