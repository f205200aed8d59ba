/*
 * PlayerProfile2 holds a player's profile: text fields such as title, motto, region, party, level,
 * reputation and home page, plus social and game counts. The constructor takes the player ID and
 * sets every text field to "", so none of them starts null. The counts start at 0. Level and
 * Reputation are strings, not numbers.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(typeof(IPlayerProfileFactory), 589826u)]
    internal sealed partial class PlayerProfile2 : IAsyncObject, IPlayerProfileClass
    {
        /// <summary>
        /// Only ID comes from the caller; each count stays 0 until set.
        /// </summary>
        public PlayerProfile2([In] string Id)
        {
            this.ID = Id;
            this.Title = "";
            this.Motto = "";
            this.Region = "";
            this.Party = "";
            this.Level = "";
            this.Reputation = "";
            this.HomePage = "";
        }

        public string ID { get; set; }
        public string Title { get; set; }
        public string Motto { get; set; }
        public string Region { get; set; }
        public string Party { get; set; }
        public string Level { get; set; }
        public string Reputation { get; set; }
        public string HomePage { get; set; }
        public int Friends { get; set; }
        public int Following { get; set; }
        public int Followers { get; set; }
        public int Listed { get; set; }
        public int Points { get; set; }
        public int MyGames { get; set; }
        public int FavoriteGames { get; set; }
        public int MyAchievements { get; set; }
    }
}
