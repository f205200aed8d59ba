/*
 * Keeps a paged view of a player's achievements for one game. The constructor binds a session and
 * starts at offset 0 with a page size of 30. The paged overload stores the offset and size, then
 * calls the parameterless overload. That overload checks the session and passes the pager itself,
 * with GameID and Owner, to the game service. Achievements exposes the backing list, and CanNext
 * judges from its count whether another page may exist.
 */
using ElviRix.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826U)]
    [Windows.Foundation.Metadata.Activatable(typeof(IGameAchievementFactory), 589826U)]
    internal sealed partial class AchievementPager
        : IAsyncObject
        , IPaging
        , IGameAchievementClass
    {
        /// <summary>
        /// Returned directly by Achievements; CanNext compares its count with Size.
        /// </summary>
        IList<AchievementItem> m_Achievements = new List<AchievementItem>();

        public AchievementPager([System.Runtime.InteropServices.In] OpenXGame session)
        {
            // A null session is rejected here because every fetch reads Session.IsValid.
            if(session == null)
            {
                throw new NullReferenceException();
            }

            Session = session;
            Offset = 0;
            // Default page size until the paged overload sets another.
            Size = 30;
        }

        public IAsyncOperation<ProcessResult> GetAchievementsAsync()
        {
            return Task.Run(async () =>
            {
                // A closed session yields an error result rather than an exception, and the
                // service is not called.
                if (Session.IsValid == false)
                {
                    return ErrorHandler.MakeErrorResult(ErrorHandler.XOSError.ErrorClosedSession);
                }

                ProcessResult result = null;

                try
                {
                    // Passing the pager itself means the current Offset and Size go along with the
                    // call.
                    result = await XLiveServiceManager.GameService.GetAchievementsAsync(this, GameID, Owner);
                }
                catch (Exception e)
                {
                    // Any exception becomes a ProcessResult with its HResult and message, so the
                    // returned operation completes with a result instead of faulting.
                    result = new ProcessResult
                    {
                        ErrorCode = e.HResult,
                        ErrorMessage = e.Message,
                        InnerException = e
                    };
                }
                return result;
            }).AsAsyncOperation();
        }
        public IAsyncOperation<ProcessResult> GetAchievementsAsync(int offset, int pageSize)
        {
            return Task.Run(async () =>
            {
                // Negative values are rejected and zero passes both checks. These exceptions fault
                // the returned operation, unlike service failures, which come back as results.
                if(offset < 0)            
                {
                    throw new ArgumentException("offset must be greater than 0");
                }
                if(pageSize < 0)
                {
                    throw new ArgumentException("pageSize must be greater than 0");
                }

                // Stored before fetching, so they stay in effect for later calls to the
                // parameterless overload.
                this.Offset = offset;
                this.Size = pageSize;

                return await this.GetAchievementsAsync();
                
            }).AsAsyncOperation();
        }

        public OpenXGame Session { get; set; }
        public string GameID { get; set; }
        public string GameName { get; set; }
        public IPlayer Owner { get; set; }
        public int AwardCount { get; set; }
        public int TotalCount { get; set; }
        public XImage2 Image { get; set; }

        public int Offset
        {
            get;
            private set;
        }

        public int Size
        {
            get;
            private set;
        }

        public bool CanNext
        {
            get
            {
                // True only when the list holds at least Size items: with Size 30, a list of 30
                // items gives true and 12 gives false.
                if(Size > m_Achievements.Count)
                {
                    return false;
                }
                return true;
            }
        }

        public IList<AchievementItem> Achievements
        {
            get
            {
                return m_Achievements;
            }
        }
    }
}
