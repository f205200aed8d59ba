/*
 * MyGame2 holds one game's ID, profile and display fields. It can be built empty or with a game
 * ID, through IMyGameFactory or a parameterless activation. GetProfileAsync runs
 * GameService.GetProfileAsync on a Task.Run task and wraps it as a WinRT IAsyncOperation.
 */
using ElviRix.Service;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Activatable(typeof(IMyGameFactory), 589826u)]
    [Activatable(589826u)]
    [Windows.Foundation.Metadata.Version(589826u)]
    internal sealed class MyGame2 : IGame, IAsyncObject, IMyGameClass
    {
        /// <summary>
        /// Sets only GameID; Profile and the display fields stay null or zero until assigned.
        /// </summary>
        public MyGame2([In] string GameId)
        {
            this.GameID = GameId;
        }

        public MyGame2()
        {
        }

        public string GameID { get; set; }

        public GameProfile Profile { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Developer { get; set; }
        public string MarketplaceId { get; set; }
        /// <summary>
        /// Kept as a string here, while GameProfile.Price is a float.
        /// </summary>
        public string Price { get; set; }
        public float UserRating { get; set; }
        public XImage2 Image { get; set; }

        public IAsyncOperation<ProcessResult> GetProfileAsync()
        {
            return Task.Run(this.GetProfileCoreAsync).AsAsyncOperation();
        }

        /// <summary>
        /// Unlike AchievementItem, this has no try/catch, so an exception from GameService faults
        /// the returned operation instead of becoming a ProcessResult.
        /// </summary>
        private async Task<ProcessResult> GetProfileCoreAsync()
        {
            return await XLiveServiceManager.GameService.GetProfileAsync(this);
        }
    }
}
