/*
 * Internal data holder for one announcement: publisher ID and name, title, text, type and an
 * integer level. All are plain settable properties with no defaults or checks.
 */
using System;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(589826u)]
    internal sealed class AnnouncementItem : IAnnouncementItemClass
    {
        public string ID { get; set; }
        public string Publisher { get; set; }
        public string PublisherName { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
        public int Level { get; set; }
    }
}
