/*
 * AchievementItem holds one achievement's data together with the game session and player it
 * belongs to. AwardAsync and GetProfileAsync start their private core methods with Task.Run and
 * wrap the task as a WinRT IAsyncOperation. Each core method calls
 * XLiveServiceManager.AchievementService and turns any exception into a ProcessResult, so a
 * service failure becomes a result rather than a faulted operation. The GetProfileAsync overloads
 * first set Session or Player and then delegate to the parameterless overload. Achievement is the
 * public runtime class, built from a GameSession through IAchievementFactory, and its constructor
 * is extern.
 */
using ElviRix.Service;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(typeof(IAchievementFactory), 589826u)]
    internal sealed partial class AchievementItem : IAsyncObject, IAchievementClass
    {
        /// <summary>
        /// Chains with default(XImage2), which is null for this class type, so Image starts null;
        /// Session, Player and AchievementKey also stay null.
        /// </summary>
        internal AchievementItem(string ID, string Name, string Description, int Point) : this(ID, Name, Description, Point, default(XImage2))
        {
        }

        /// <summary>
        /// Only HowTo gets a default (""); LeaderboardId, Score and Comments stay null until
        /// assigned.
        /// </summary>
        internal AchievementItem(string ID, string Name, string Description, int Point, XImage2 Image)
        {
            this.ID = ID;
            this.Name = Name;
            this.Description = Description;
            this.Point = Point;
            this.Image = Image;
            this.HowTo = "";
        }

        /// <summary>
        /// A key of only spaces trims to "" and is rejected just like null. Player is read once
        /// here from session.CurrentPlayer, so a later change to the session's current player does
        /// not reach this item.
        /// </summary>
        public AchievementItem([In] OpenXGame session, [In] string AchievementKey)
        {
            if (session == null)
            {
                throw new NullReferenceException("Game Session can not be null when create a Achievement object");
            }
            if (AchievementKey == null || AchievementKey.Trim() == "")
            {
                throw new NullReferenceException("Achievement Key can not be null when create a Achievement object");
            }
            this.Session = session;
            this.AchievementKey = AchievementKey;
            this.ID = AchievementKey;
            this.Player = session.CurrentPlayer;
        }

        public IAsyncOperation<ProcessResult> AwardAsync()
        {
            // Task.Run moves the service call off the calling thread. AwardCoreAsync catches
            // everything, so the operation normally completes with a ProcessResult whose ErrorCode
            // tells success or failure.
            return Task.Run(this.AwardCoreAsync).AsAsyncOperation();
        }

        public IAsyncOperation<ProcessResult> GetProfileAsync()
        {
            return Task.Run(this.GetProfileCoreAsync).AsAsyncOperation();
        }

        /// <summary>
        /// The null check runs inside the task, so a null session faults the returned operation
        /// instead of throwing to the caller. Session is replaced before the nested call, which
        /// starts a second Task.Run.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetProfileAsync(OpenXGame session)
        {
            return Task.Run<ProcessResult>(async () =>
            {
                if (session == null)
                {
                    throw new NullReferenceException("Game session can not be null");
                }
                this.Session = session;
                return await this.GetProfileAsync();
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Only player is checked and stored here. Like the overload above, the null check faults
        /// the operation rather than throwing synchronously.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetProfileAsync(OpenXGame session, IPlayer player)
        {
            return Task.Run<ProcessResult>(async () =>
            {
                if (player == null)
                {
                    throw new NullReferenceException("player can not be null");
                }
                this.Player = player;
                return await this.GetProfileAsync();
            }).AsAsyncOperation();
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HowTo { get; set; }
        public string LeaderboardId { get; set; }
        public string Score { get; set; }
        public string Comments { get; set; }
        public int Point { get; set; }
        public XImage2 Image { get; set; }
        public OpenXGame Session { get; set; }
        public IPlayer Player { get; set; }
        /// <summary>
        /// GetProfileCoreAsync resets this to false before every profile fetch.
        /// </summary>
        public bool IsSubmit { get; set; }
        public bool IsOnline { get; set; }
        public bool IsSecret { get; set; }
        public bool IsEarned { get; set; }
        /// <summary>
        /// IsOnline is sent only with a Time.
        /// </summary>
        public DateTime? Time { get; set; }

        /// <summary>
        /// Set only by the session constructor, where it equals ID.
        /// </summary>
        internal string AchievementKey { get; set; }

        /// <summary>
        /// The service receives both this item and Session. On any exception, ErrorCode takes the
        /// exception's HResult, so ReturnValue turns false whenever that HResult is nonzero.
        /// </summary>
        private async Task<ProcessResult> AwardCoreAsync()
        {
            ProcessResult result = null;
            try
            {
                result = await XLiveServiceManager.AchievementService.AwardAsync(this, this.Session);
            }
            catch (Exception ex)
            {
                result = new ProcessResult();
                result.ErrorCode = ex.HResult;
                result.ErrorMessage = ex.Message;
                result.InnerException = ex;
            }
            return result;
        }

        /// <summary>
        /// IsSubmit is cleared before the call. Only this item is passed, and exceptions are
        /// converted exactly as in AwardCoreAsync.
        /// </summary>
        private async Task<ProcessResult> GetProfileCoreAsync()
        {
            this.IsSubmit = false;
            ProcessResult result = null;
            try
            {
                result = await XLiveServiceManager.AchievementService.GetProfileAsync(this);
            }
            catch (Exception ex)
            {
                result = new ProcessResult();
                result.ErrorCode = ex.HResult;
                result.ErrorMessage = ex.Message;
                result.InnerException = ex;
            }
            return result;
        }
    }

    [Activatable(typeof(IAchievementFactory), 589826u)]
    [Windows.Foundation.Metadata.Version(589826u)]
    public sealed class Achievement : IAsyncObject, IAchievementClass
    {
        public extern Achievement([In] GameSession session, [In] string AchievementKey);
    }
}
