using System;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    /// <summary>
    /// Activatable with no arguments.
    /// </summary>
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(589826u)]
    internal sealed class AnnouncementItem : IAnnouncementItemClass
    {
    }
}
