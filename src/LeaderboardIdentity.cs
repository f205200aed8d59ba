/*
 * Describes a leaderboard by its ID, title and value type. Callers build instances through the two
 * static Create overloads. Both overloads go through the constructor, which rejects a null ID or
 * title.
 */
using System;

namespace ElviRix
{
    [Windows.Foundation.Metadata.Static(typeof(ILeaderboardProfileStatic), 589826U)]
    [Windows.Foundation.Metadata.Version(589826U)]
    internal sealed partial class LeaderboardIdentity : ILeaderboardProfileClass
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public ValueKind DataType { get; set; }

        protected LeaderboardIdentity(string ID, string Title, ValueKind type)
        {
            // Both overloads reach this check, so either one throws for a null ID. The
            // two-argument overload always supplies a non-null title.
            if (ID == null || Title == null)
            {
                throw new NullReferenceException("The ID and Title of LeaderboardIdentity can not be null");
            }

            this.ID = ID;
            this.Title = Title;
            this.DataType = type;
        }

        /// <summary>
        /// 创建排行榜信息类，用于获取某个特定的排行榜
        /// </summary>
        /// <param name="ID">排行榜的ID</param>
        /// <param name="Title">排行榜标题</param>
        /// <param name="type"> 数据类型 </param>
        /// <returns> LeaderboardIdentity </returns>
        public static LeaderboardIdentity Create([System.Runtime.InteropServices.In] string ID, [System.Runtime.InteropServices.In] string Title,
            [System.Runtime.InteropServices.In] ValueKind type)
        {
            return new LeaderboardIdentity(ID, Title, type);
        }

        /// <summary>
        /// 创建排行榜信息类，用于获取默认的排行榜集合
        /// </summary>
        /// <param name="ID">默认排行榜的ID</param>
        /// <param name="type">默认排行榜的数据类型</param>
        /// <returns> LeaderboardIdentity </returns>
        public static LeaderboardIdentity Create([System.Runtime.InteropServices.In] string ID, [System.Runtime.InteropServices.In] ValueKind type)
        {
            // The empty title passes the null check. The doc comment describes this overload as
            // selecting the default leaderboard set rather than one named leaderboard.
            return new LeaderboardIdentity(ID, "", type);
        }
    }
}
