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
        /// Text fields start empty rather than null, so readers need no null checks.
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
    }
}
