using System;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    /// <summary>
    /// Activatable with no arguments.
    /// </summary>
    [Activatable(589826u)]
    [Windows.Foundation.Metadata.Version(589826u)]
    internal sealed class GameProfile : IGameProfileClass
    {
    }
}
