/*
 * Internal data holder for a game's profile: identity, contact, developer, category, release,
 * supported devices, links, marketplace ID, price, download, online and total counts, and an
 * image. Price here is a float, while MyGame2 keeps Price as a string. The properties carry no
 * defaults, so strings and Image start null.
 */
using System;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Activatable(589826u)]
    [Windows.Foundation.Metadata.Version(589826u)]
    internal sealed class GameProfile : IGameProfileClass
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string Developer { get; set; }
        public string Category { get; set; }
        public string Released { get; set; }
        public string SupportDevices { get; set; }
        public string URL { get; set; }
        public string Tag { get; set; }
        public string MarketplaceId { get; set; }
        public float Price { get; set; }
        public int DownloadNumber { get; set; }
        public int OnlineNumber { get; set; }
        public int TotalNumber { get; set; }
        public XImage2 Image { get; set; }
    }
}
