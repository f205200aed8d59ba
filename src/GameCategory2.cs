namespace ElviRix
{
    /// <summary>
    /// One category of the game catalogue, as Game.GetCategory lists it.
    /// </summary>
    [Windows.Foundation.Metadata.Version(589826U)]
    [Windows.Foundation.Metadata.Activatable(589826U)]
    internal sealed class GameCategory2 : IGameCategoryClass
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
