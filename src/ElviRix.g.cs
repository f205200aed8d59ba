#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace ElviRix
{
    [global::Windows.Foundation.Metadata.VersionAttribute(
        589826)]
    public enum LanguageSetting
    {
        English = 0,
        SimplifiedChinese = 1,
    }
    [global::Windows.Foundation.Metadata.VersionAttribute(
        589826)]
    public enum LeaderboardType
    {
        Int = 0,
        Float = 1,
        DateTime = 2,
    }
    [global::Windows.Foundation.Metadata.VersionAttribute(
        589826)]
    public enum PlayerState
    {
        Online = 0,
        Offline = 1,
        Playing = 2,
        Away = 3,
        Busy = 4,
    }
    [global::Windows.Foundation.Metadata.VersionAttribute(
        589826)]
    public enum PublishStatus
    {
        Published = 0,
        Unpublished = 1,
        All = 2,
    }
}
#pragma warning restore 108
#pragma warning restore 114
