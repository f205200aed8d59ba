namespace ElviRix
{
    /// <summary>
    /// Declares no members of its own.
    /// </summary>
    [Windows.Foundation.Metadata.Version(589826U)]
    [Windows.Foundation.Metadata.Activatable(589826U)]
    internal sealed class GameCategory2 : IGameCategoryClass
    {
    }
}
