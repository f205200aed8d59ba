/*
 * Static interface for GameSearch, ExclusiveTo that class with its own GUID. It backs the static
 * GameCategories vector named by GameSearch's Static attribute.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.ExclusiveTo(typeof(GameSearch))]
    [Windows.Foundation.Metadata.Version(589826u), Windows.Foundation.Metadata.Guid(441522793u, 24120, 18466, 137, 109, 232, 156, 223, 180, 143, 29)]
    internal interface IGameSearchStatic
    {
        IVector<GameCategory> GameCategories { get; }
    }
}
