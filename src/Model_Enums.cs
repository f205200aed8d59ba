/*
 * Internal enums used by the model and service layers: service state, follow state, game scope,
 * language, value kind, presence, privacy, publish status, rank period and sort order. Only
 * ServiceState has XmlEnum attributes, so XML serialization writes it as digits and writes the
 * other enums by their member names. Each enum without explicit values starts at zero with its
 * first member.
 */
using System;
using System.Xml.Serialization;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum ServiceState
    {
        /// <summary>
        /// Maps each state to its numeric string, so Shutdown is serialized as "4".
        /// </summary>
        [XmlEnum("0")] Start,
        [XmlEnum("1")] Active,
        [XmlEnum("2")] Close,
        [XmlEnum("3")] TimeOut,
        [XmlEnum("4")] Shutdown
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum InternalFollowState
    {
        None,
        FollowPlayer,
        FollowMe,
        Friends
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum GameScope
    {
        All,
        Game,
        App
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum Language
    {
        English,
        SimplifiedChinese
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum ValueKind
    {
        Int,
        Float,
        DateTime
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum PresenceStatus
    {
        Online,
        Offline,
        Playing,
        Away,
        Busy
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum PrivacyLevel
    {
        Anonymous,
        Normal,
        Social
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum PublishStatus2
    {
        Published,
        Unpublished,
        All
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum RankPeriod
    {
        All,
        Daily,
        Weekly
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum SortOrder
    {
        Asc,
        Desc
    }
}
