using System;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    /// <summary>
    /// Windows Runtime projection of OpenXGame, named by the projections' constructors and
    /// factories.
    /// </summary>
    [Windows.Foundation.Metadata.Version(589826u)]
    public sealed class GameSession : IAsyncObject, IGameSessionClass
    {
    }
}
